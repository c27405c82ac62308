/*
 * Zips groups of files into one archive on a BackgroundWorker and exposes progress and completion
 * as notifying properties. Start runs DoZip on the worker. DoZip sums the input sizes, adds each
 * group of files under its matching archive folder, and saves. DotNetZip's save events are turned
 * into a 0–100 percentage that is reported through ProgressChanged. Stop only raises the
 * cancellation flag, which DoZip checks between groups, before saving and on each save event. When
 * the worker ends, the handler marks success or logs the error, and raises Completed either way.
 */
using System;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using Ionic.Zip;
using System.ComponentModel;
using System.IO;

namespace UnifiedGUI.Data
{
  internal class ZipTask : PropertyNotifyBase, ITask
  {
    private readonly BackgroundWorker _worker;
    private readonly string _name;
    /// <summary>
    /// Parallel to _paths: the files in _files[i] are placed under the archive folder _paths[i].
    /// </summary>
    private readonly string[][] _files;
    private readonly string[] _paths;
    private readonly string _zipFile;
    private double _progress;
    private bool _hasCompleted;
    
    public ZipTask(string name, string[][] files, string[] paths, string zipFile)
    {
      _name = name;
      _files = files;
      _paths = paths;
      _zipFile = zipFile;
      _progress = 0.0;
      _hasCompleted = false;

      _worker = new BackgroundWorker();
      _worker.WorkerReportsProgress = true;
      _worker.ProgressChanged += (sender, args) =>
      {
        ProgressValue = args.ProgressPercentage;
      };

      _worker.WorkerSupportsCancellation = true;
      _worker.RunWorkerCompleted += (sender, args) =>
      {
        if (args.Error != null)
        {
          // The archive was not created: the error is logged and the task is left unfinished, so
          // it may be started again; Completed still takes it off the status bar.
          ServiceLocator.Log.Exception("Failed to create " + _zipFile, args.Error);
          ProgressValue = 0.0;
        }
        else
        {
          HasCompleted = true;
        }
        if (Completed != null)
        {
          Completed(this);
        }
      };
      _worker.DoWork += (a, b) =>
      {
        DoZip();
      };
    }

    public string Name
    {
      get
      {
        return _name;
      }
    }

    public bool IsIndeterminate
    {
      // Always false, because the constructor turns progress reporting on.
      get { return !_worker.WorkerReportsProgress; }
    }

    public double ProgressValue
    {
      get
      {
        return _progress;
      }
      private set
      {
        if (_progress != value)
        {
          _progress = value;
          OnPropertyChanged("ProgressValue");
        }
      }
    }

    public bool HasCompleted
    {
      get { return _hasCompleted; }
      private set
      {
        _hasCompleted = value;
        OnPropertyChanged("HasCompleted");
      }
    }

    public bool CanStop
    {
      get { return _worker.WorkerSupportsCancellation; }
    }

    public void Start()
    {
      // A finished task is not run again. Starting one that is still running makes RunWorkerAsync
      // throw.
      if (!_hasCompleted)
      {
        _worker.RunWorkerAsync();
      }
    }

    public void Stop(bool isWaiting)
    {
      _worker.CancelAsync();
    }

    public event Action<ITask> Completed;

    private void DoZip()
    {
      long totalToRead = 0;
      long totalSoFar = 0;
      long count = 0;

      for (int index = 0; index < _files.Length; index++)
      {
        foreach (var f in _files[index])
        {
          var fileInfo = new FileInfo(f);
          totalToRead += fileInfo.Length;
        }

      }
      // Scales the byte total down to one percent, so count / totalToRead is a percentage: 500
      // bytes in total gives 5, and 250 bytes read then reports 50. The floor of 1 avoids dividing
      // by zero when the inputs total under 100 bytes.
      totalToRead = Math.Max(totalToRead / 100, 1);

      if (!_worker.CancellationPending)
      {
        using (var zip = new ZipFile(_zipFile))
        {
          zip.SaveProgress += (sender, args) =>
          {
            if (_worker.CancellationPending)
            {
              args.Cancel = true;
            }
            else
            {
              if (args.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
              {
                // BytesTransferred starts again from zero at each entry, so the running total at
                // the entry's start is kept and added to it.
                totalSoFar = count;
              }

              if (args.EventType == ZipProgressEventType.Saving_EntryBytesRead)
              {
                count = totalSoFar + args.BytesTransferred;
                _worker.ReportProgress((int)(count / totalToRead));
              }
            }
          };

          for (int index = 0; index < _files.Length && !_worker.CancellationPending; index++)
          {
            zip.AddFiles(_files[index], _paths[index]);
          }

          if (!_worker.CancellationPending)
          {
            zip.Save();
          }
        }
      }
    }
  }
}
