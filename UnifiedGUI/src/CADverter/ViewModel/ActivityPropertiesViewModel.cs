/*
 * Exposes one activity model's data to a properties view: its input file, its output file or
 * remote output names, per-component results for structure activities, and flags for which result
 * files exist in the cache. The constructor stores the activity and an optional parent, fills the
 * data once through UpdateData, and then subscribes to the activity's PropertyChanged, so Dispose
 * is needed to detach. File icons start as bundled placeholder images and are replaced when
 * FileIconService's background request calls back, with each callback moved onto the dispatcher
 * thread. A Status change reruns UpdateData, and any changed name that matches a property here is
 * raised again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
   internal class ActivityPropertiesViewModel : PropertyNotifyBase, IDisposable
   {
      #region constructor

      /// <summary>
      /// parent may be null; when given, the input side (file name, icon source and CAD system) is
      /// taken from the parent instead of the activity. UpdateData runs before subscribing, so the
      /// first refresh cannot come from an event.
      /// </summary>
      public ActivityPropertiesViewModel(IActivityModel activity, IActivityModel parent)
      {
         _activity = activity;
         _parent = parent;
         UpdateData();
         
         // listen to activity model to update data
         activity.PropertyChanged += OnActivityChanged;
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Only removes the handler; until this runs the activity's event keeps a reference to this
      /// view model.
      /// </summary>
      public void Dispose()
      {
         _activity.PropertyChanged -= OnActivityChanged;
      }

      #endregion

      #region public properties

      // activity data
      public string Title => _activity.DisplayName + " Properties";
      public string Type => _activity.Action;
      public string Date => _activity.DateText;
      public string StatusImage => _activity.StatusImage;
      public string Status => _activity.StatusText;

      // input file section
      public ImageSource FileImage
      {
         // Built lazily on first read and then cached. The icon source is the parent's OutputName
         // when set, otherwise the activity's, not _inputFile. If that path exists as a file or
         // folder, a placeholder is shown and a large-icon request is queued; otherwise a cross is
         // shown and no request is made.
         get
         {
            if (_image == null)
            {
               // initial image
               string file = null;

               if (_parent?.OutputName != null)
                  file = _parent.OutputName;
               else if (_activity.OutputName != null)
                  file = _activity.OutputName;

               if (file != null && (File.Exists(file) || Directory.Exists(file)))
               {
                  _image = new BitmapImage(new Uri("/Images/open_file_32.png", UriKind.Relative));

                  // get large image on background thread
                  FileIconService.RequestLargeImage(file, FileImageAvailable);
               }
               else
               {
                  // cross
                  _image = new BitmapImage(new Uri("/Images/cross_32.png", UriKind.Relative));
               }
            }

            return _image;
         }

         // Used by FileImageAvailable; a null icon becomes the cross image, so the view never
         // binds to null here.
         private set
         {
            if (value == null)
            {
               // image for unknown file type
               _image = new BitmapImage(new Uri("/Images/cross_32.png", UriKind.Relative));
            }
            else
            {
               _image = value;
            }

            OnPropertyChanged("FileImage");
         }
      }

      /// <summary>
      /// Path.GetFileName and GetDirectoryName return null for a null path, so these stay null
      /// until UpdateData finds an input file.
      /// </summary>
      public string FileName => Path.GetFileName(_inputFile);

      public string FilePath => Path.GetDirectoryName(_inputFile);

      public string CADSystem => _parent != null ? _parent.System : _activity.System;

      /// <summary>
      /// File.Exists returns false for a null path, so a missing input shows the placeholder text.
      /// "F" is the full date and long time pattern of the current culture.
      /// </summary>
      public string FileModified
      {
         get
         {
            if (!File.Exists(_inputFile))
               return "<file not found>";

            return File.GetLastWriteTime(_inputFile).ToString("F");
         }
      }

      /// <summary>
      /// A missing input file gives an empty string, whereas OutputSize gives "0 bytes".
      /// </summary>
      public string FileSize
      {
         get
         {
            if (!File.Exists(_inputFile))
               return "";

            return FileIconService.GetSizeText(new FileInfo(_inputFile).Length);
         }
      }

      public string Config => _activity.Config;

      /// <summary>
      /// Options are shown only for user-defined read, write or direct activities, although Options
      /// returns the text for any read, write or direct activity.
      /// </summary>
      public bool HasOptions => (_activity.IsRead || _activity.IsWrite || _activity.IsDirect) && _activity.IsUserDefined;

      public string Options => (_activity.IsRead || _activity.IsWrite || _activity.IsDirect) ? _activity.Options : "";

      // activity results
      public bool HasSummary
      {
         get { return _hasSummary; }
         // Each setter raises its notification even when the value is unchanged; UpdateData checks
         // the backing field first, so in practice each flag is raised once when it turns true.
         private set
         {
            _hasSummary = value;
            OnPropertyChanged("HasSummary");
         }
      }

      public bool HasDetails
      {
         get { return _hasDetails; }
         private set
         {
            _hasDetails = value;
            OnPropertyChanged("HasDetails");
         }
      }

      public bool HasOutput
      {
         get { return _hasOutput; }
         private set
         {
            _hasOutput = value;
            OnPropertyChanged("HasOutput");
         }
      }

      public bool HasMultiOutput
      {
         get { return _hasMultiOutput; }
         private set
         {
            _hasMultiOutput = value;
            OnPropertyChanged("HasMultiOutput");
         }
      }

      public bool HasStructureSummary
      {
         get { return _hasStructureSummary; }
         private set
         {
            _hasStructureSummary = value;
            OnPropertyChanged("HasStructureSummary");
         }
      }

      public bool HasStructureDetail
      {
         get { return _hasStructureDetail; }
         private set
         {
            _hasStructureDetail = value;
            OnPropertyChanged("HasStructureDetail");
         }
      }

      public bool HasStructureOutput
      {
         get { return _hasStructureOutput; }
         private set
         {
            _hasStructureOutput = value;
            OnPropertyChanged("HasStructureOutput");
         }
      }

      // output file or data base section
      public bool CanWriteFile => _activity.IsWrite || _activity.IsExport || _activity.IsDirect;

      public bool IsRead => _activity.IsRead;

      /// <summary>
      /// True for every activity kind except ones where none of the five flags is set.
      /// </summary>
      public bool IsTranslation => _activity.IsRead || _activity.IsWrite || _activity.IsDirect || _activity.IsExport || _activity.IsStructure;

      /// <summary>
      /// Decided by the interface the model implements, not by its IsStructure flag.
      /// </summary>
      public bool IsStructure => _activity is IComponentActivity;

      public bool IsRemote => _activity is IRemoteOutput;

      public bool IsStandard => !IsStructure && !IsRemote;

      public ImageSource OutputImage
      {
         // Unlike FileImage this returns null, not a cross, while the output cannot be written or
         // does not exist yet, and it is re-evaluated on each read until a file appears.
         // UpdateData raises OutputImage once the file exists, so the binding reads again and
         // starts the icon request.
         get
         {
            if (_outImage == null && CanWriteFile && _outputFile != null && File.Exists(_outputFile))
            {
               // initial image
               _outImage = new BitmapImage(new Uri("/Images/open_file_32.png", UriKind.Relative));

               // get large image on background thread
               FileIconService.RequestLargeImage(_outputFile, OutputImageAvailable);
            }

            return _outImage;
         }

         private set
         {
            _outImage = value;
            OnPropertyChanged("OutputImage");
         }
      }

      public string OutputFileName => Path.GetFileName(_outputFile);

      public string OutputFilePath => Path.GetDirectoryName(_outputFile);

      /// <summary>
      /// For a direct activity the model must be a DirectActivityModel, because the cast result is
      /// dereferenced.
      /// </summary>
      public string OutputSystem => _activity.IsDirect ? (_activity as DirectActivityModel).SystemWrite : _activity.System;

      public string OutputDate
      {
         get
         {
            if (!File.Exists(_outputFile))
               return "<file not found>";

            return File.GetLastWriteTime(_outputFile).ToString("F");
         }
      }

      public string OutputSize
      {
         get
         {
            if (!File.Exists(_outputFile))
               return "0 bytes";

            return FileIconService.GetSizeText(new FileInfo(_outputFile).Length);
         }
      }

      // file list
      public ObservableCollection<FileData> FileList => _files;

      /// <summary>
      /// Null until UpdateData runs for an activity that implements IRemoteOutput.
      /// </summary>
      public string[] OutputList => _outputFiles;

      public OutputResult[] OutputResults => _outputResults;

      #endregion

      #region private methods

      /// <summary>
      /// Refreshes from the model on construction and after each new run. Paths are resolved only
      /// while still null: input comes from the parent's FileName, else a direct model's FileName,
      /// else the activity's OutputName. Then exactly one branch runs: component activities rebuild
      /// the file list, remote outputs refresh the name list, and all others update the result
      /// flags.
      /// </summary>
      private void UpdateData()
      {
         // update file paths
         if (_inputFile == null)
            _inputFile = _parent != null ? _parent.FileName
                                         : (_activity.IsDirect ? (_activity as DirectActivityModel).FileName : _activity.OutputName);

         if (_outputFile == null)
            _outputFile = _activity.IsDirect ? (_activity as DirectActivityModel).OutputFileName : _activity.OutputName;

         // update component list
         if (_activity is IComponentActivity)
         {
            // The list is rebuilt on every call so a rerun does not append duplicate rows.
            _files.Clear();

            // A ReadID of -1 adds a translator-read row ahead of the structure row; component rows
            // never report summary or details files.
            if (_activity.ReadID == -1) // combined activity
               _files.Add(new FileData("Translator read",
                     ServiceLocator.Cache.HasScreenFile(_activity.ID),
                     ServiceLocator.Cache.HasProgressFile(_activity.ID),
                     ServiceLocator.Cache.HasViewerFile(_activity.ID),
                     _activity.Result.ToString()));

            // A component activity must also implement IStructureActivity, since the cast result
            // is dereferenced.
            _files.Add(new FileData("Structure",
                     ServiceLocator.Cache.HasStructureScreenFile(_activity.ID),
                     ServiceLocator.Cache.HasStructureProgressFile(_activity.ID),
                     ServiceLocator.Cache.HasStructureFile(_activity.ID),
                     (_activity as IStructureActivity).FullReadResult.ToString()));

            foreach (var name in (_activity as IComponentActivity).ComponentNames)
               _files.Add(new FileData("Component: " + name,
                     false,
                     false,
                     ServiceLocator.Cache.HasComponentFile(_activity.ID, name),
                     (_activity as IComponentActivity).GetComponentResult(name).ToString()));
         }
         else if (_activity is IRemoteOutput)
         {
            _outputFiles = (_activity as IRemoteOutput).OutputNames;
            OnPropertyChanged("OutputList");
         }
         else
         {
            // update result section
            if (!_hasSummary)
               if (ServiceLocator.Cache.HasScreenFile(_activity.ID))
                  HasSummary = true;

            if (!_hasDetails)
               if (ServiceLocator.Cache.HasProgressFile(_activity.ID) || ServiceLocator.Cache.HasProgressXMLFile(_activity.ID))
                  HasDetails = true;

            // With more than one entry, the results array is rebuilt each call: for three entries,
            // three OutputResult objects are created, each starting its own icon request. A single
            // entry, or none, falls through to the single-output check instead.
            if (_activity.OutputResults != null && _activity.OutputResults.Length > 1)
            {
               _outputResults = new OutputResult[_activity.OutputResults.Length];

               for (int i = 0; i < _activity.OutputResults.Length; i++)
               {
                  _outputResults[i] = new OutputResult(_activity.OutputResults[i].Key,
                     ActivityModel.ResultToText(_activity.OutputResults[i].Value));
               }

               HasMultiOutput = true;
               OnPropertyChanged("OutputResults");
            }
            else if (!_hasOutput)
            {
               // A read counts as having output when the cache holds a viewer file for it, even
               // though no output file exists.
               if (_activity.IsRead && ServiceLocator.Cache.HasViewerFile(_activity.ID))
               {
                  // Typically read does not create an output file but instead cache a
                  // trivially parsed CAD format
                  HasOutput = true;
               }
               else if (File.Exists(_outputFile))
               {
                  // The output properties are raised again because their values depend on the file
                  // that has just appeared.
                  HasOutput = true;
                  OnPropertyChanged("OutputImage");
                  OnPropertyChanged("OutputDate");
                  OnPropertyChanged("OutputSize");
               }
            }

            // update structure result section
            if (_activity.IsExport)
            {
               // Structure results are tracked only for export activities, with the same set-once
               // rule.
               if (!_hasStructureSummary)
                  if (ServiceLocator.Cache.HasStructureScreenFile(_activity.ID))
                     HasStructureSummary = true;

               if (!_hasStructureDetail)
                  if (ServiceLocator.Cache.HasStructureProgressFile(_activity.ID))
                     HasStructureDetail = true;

               if (!_hasStructureOutput)
                  if (ServiceLocator.Cache.HasStructureFile(_activity.ID))
                     HasStructureOutput = true;
            }
         }
      }

      /// <summary>
      /// May be called on a background thread, so the assignment is marshalled with a blocking
      /// Dispatcher.Invoke. A null result is ignored and the placeholder stays.
      /// </summary>
      private void FileImageAvailable(IAsyncResult res)
      {
         if (res != null)
         {
            ServiceLocator.Dispatcher.Invoke(new Action(delegate
            {
               FileImage = FileIconService.GetLargeImageFromResult(res);
            }));
         }
      }

      /// <summary>
      /// Writes the field directly rather than through the setter, so the cross fallback and the
      /// notification are done here.
      /// </summary>
      private void OutputImageAvailable(IAsyncResult res)
      {
         if (res != null)
         {
            ServiceLocator.Dispatcher.Invoke(new Action(delegate
            {
               _outImage = FileIconService.GetLargeImageFromResult(res);

               if (_outImage == null) // replace with an X
                  _outImage = new BitmapImage(new Uri("/Images/cross_32.png", UriKind.Relative));

               OnPropertyChanged("OutputImage");
            }));
         }
      }

      /// <summary>
      /// On "Status", UpdateData reruns on the dispatcher thread. Then the name is looked up among
      /// this object's properties: for example "Status" matches Status and is raised again, but a
      /// change to DisplayName is not forwarded to Title, because no property here has that name.
      /// </summary>
      private void OnActivityChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == "Status")
         {
            ServiceLocator.Dispatcher.Invoke(new Action(delegate
               {
                  // update all data since a new run occurred for this activity
                  UpdateData();
               }));
         }

         // check to see if the model has a property on the view model
         if (TypeDescriptor.GetProperties(this)[args.PropertyName] != null)
            OnPropertyChanged(args.PropertyName);
      }

      #endregion

      #region member data

      // model
      readonly IActivityModel _activity;
      /// <summary>
      /// Null when the activity has no parent; every use checks for that.
      /// </summary>
      readonly IActivityModel _parent;

      // file info
      readonly ObservableCollection<FileData> _files = new ObservableCollection<FileData>();

      // input file
      string _inputFile;

      // output file
      string _outputFile;
      /// <summary>
      /// Set only for remote-output activities; otherwise stays null.
      /// </summary>
      string[] _outputFiles;
      OutputResult[] _outputResults;

      // file image
      ImageSource _image;
      ImageSource _outImage;

      // results
      bool _hasSummary;
      bool _hasDetails;
      bool _hasOutput;
      bool _hasMultiOutput;
      bool _hasStructureSummary;
      bool _hasStructureDetail;
      bool _hasStructureOutput;

      #endregion

      #region FileData
      /// <summary>
      /// One immutable row of the component file list, holding which cached files exist for that
      /// item and its result text.
      /// </summary>
      public class FileData
      {
         public FileData(string name, bool summary, bool details, bool output, string result)
         {
            Name = name;
            Summary = summary;
            Details = details;
            Output = output;
            Result = result;
         }

         public string Name { get; private set; }

         public bool Summary { get; private set; }

         public bool Details { get; private set; }

         public bool Output { get; private set; }

         public string Result { get; private set; }
      }
      #endregion

      #region OutputResult
      /// <summary>
      /// One entry of a multi-output activity. The constructor starts its icon request at once;
      /// FileImage stays null until the callback runs.
      /// </summary>
      public class OutputResult : PropertyNotifyBase
      {
         public OutputResult(string fileName, string result)
         {
            Name = Path.GetFileName(fileName);
            FilePath = Path.GetDirectoryName(fileName);
            Exists = File.Exists(fileName);
            Result = result;

            // get large image on background thread
            FileIconService.RequestLargeImage(fileName, FileImageAvailable);
         }

         public ImageSource FileImage { get; private set; }

         public string Name { get; private set; }

         public bool Exists { get; private set; }

         public string FilePath { get; private set; }

         public string Result { get; private set; }

         /// <summary>
         /// Unlike the outer FileImageAvailable, a null result still produces the cross image, so
         /// every entry ends with an icon once its callback has run.
         /// </summary>
         private void FileImageAvailable(IAsyncResult res)
         {
            ServiceLocator.Dispatcher.Invoke(new Action(delegate
            {
               ImageSource image = null;

               if (res != null)
               {
                  image = FileIconService.GetLargeImageFromResult(res);
               }

               FileImage = image ?? new BitmapImage(new Uri("/Images/cross_32.png", UriKind.Relative));

               OnPropertyChanged("FileImage");
            }));
         }
      }
      #endregion
   }
}
