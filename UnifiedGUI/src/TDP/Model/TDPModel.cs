/*
 * Keeps the list of package files found in one folder and mirrors the active package's entries
 * into PackageEntryVM objects for the UI. Setting ActivePackage moves the CollectionChanged
 * subscription to the new package and rebuilds the mirror. After that, SynchronizePackageChanges
 * applies each add, remove or reset incrementally. Both updates are queued through
 * ServiceLocator.Dispatcher and read the active package when they run, not when they are queued.
 * Methods that edit contents or read LastError need an active package.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.TDP.ViewModel;
using System.Collections.ObjectModel;

namespace UnifiedGUI.TDP.Model
{
    internal class TDPModel
    {
        public const string NAME = "Technical Data Package";
        public const string ICON = "pack_3_16.png";

        /// <summary>
        /// Folder scanned for .tdp files on construction and used as the location for new packages.
        /// </summary>
        private readonly string _packagePath;

        private PackageModel _activePackage;
        /// <summary>
        /// Mirror of the active package's Contents, kept index-aligned with it by UpdateContents
        /// and SynchronizePackageChanges.
        /// </summary>
        private ObservableCollection<PackageEntryVM> _activeContents = new ObservableCollection<PackageEntryVM>();

        
        public TDPModel(string tdpPath)
        {
            _packagePath = tdpPath;
            Packages = new ObservableCollection<PackageModel>();
            LoadPackages();
        }

        public ObservableCollection<PackageModel> Packages { get; private set; }

        public PackageModel ActivePackage 
        { 
            get
            {
                return _activePackage;
            }        
            set
            {
                if (_activePackage != null)
                {
                    // Detaching from the previous package keeps its later changes out of the new
                    // package's mirror.
                    _activePackage.Contents.CollectionChanged -= SynchronizePackageChanges;
                }
                _activePackage = value;
                if (_activePackage != null)
                {
                    _activePackage.Contents.CollectionChanged += SynchronizePackageChanges;
                }
                // Rebuilds even when the same package is set again; a null value leaves the mirror
                // empty.
                UpdateContents();
            }
        }

        public ObservableCollection<PackageEntryVM> ActiveContents => _activeContents;

        public string LastError => _activePackage.LastError;

        public PackageModel AddNewPackage()
        {
            // New packages start from "New Package", and PackageModel appends a number when that
            // file exists, e.g. "New Package1".
            PackageModel package = new PackageModel(Path.Combine(_packagePath, "New Package.tdp"), true);
            Packages.Add(package);

            return package;
        }

        public bool AddFileToContents(string file)
        {
            // Duplicates are detected by file name only, so a same-named file from another folder
            // is rejected.
            if (ActivePackage.Contains(file))
            {
                return false;
            }

            if (Directory.Exists(file))
            {
                return ActivePackage.AddDirectory(file);
            }
            else
            {
                return ActivePackage.AddFile(file);
            }
        }

        public bool CanSaveContents()
        {
            return (_activePackage != null && _activePackage.Contents.Count > 0);
        }

        public void SavePackageContents(PackageModel package, string path)
        {
            package.ExtractFiles(path);
        }

        public void Copy(PackageModel package, string fileName)
        {
            // Overwrites fileName if it already exists.
            File.Copy(package.FileName, fileName, true);
        }

        public bool DeletePackage(PackageModel package)
        {
            try
            {
                // The active reference and its view models are cleared before the file is deleted;
                // any failure is logged and reported as false.
                if (package == _activePackage)
                {
                    _activePackage = null;
                    _activeContents.Clear();
                }
                File.Delete(package.FileName);
                Packages.Remove(package);
            }
            catch(Exception ex)
            {
                ServiceLocator.Log.Debug("Exception deleting package: " + ex.Message);
                return false;
            }
            return true;
        }

        public bool DeleteEntry(PackageEntryVM entry)
        {
            return ActivePackage.Remove(entry.Name);
        }

        private void LoadPackages()
        {
            if (Directory.Exists(_packagePath))
            {
                // Only the top level of the folder is searched, and a file that fails to open is
                // logged and skipped so the rest still load.
                string[] files = Directory.EnumerateFiles(_packagePath, "*" + PackageModel.TDP_EXT).ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        Packages.Add(new PackageModel(files[i]));
                    }
                    catch (Exception ex)
                    {
                        ServiceLocator.Log.Error($"Failed to load Technical Data Package: {Path.GetFileNameWithoutExtension(files[i])} ({ex.Message})");
                    }
                }
            }
            else
            {
                // A missing folder is created and starts with no packages.
                Directory.CreateDirectory(_packagePath);
            }
        }

        private void UpdateContents()
        {
            // The lambda reads _activePackage when it runs, so an assignment made after queueing
            // wins.
            ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
            {
                _activeContents.Clear();

                if (_activePackage != null)
                {
                    
                    foreach (IPackageEntry entry in _activePackage.Contents)
                    {
                        // Root and attached flags are read once per entry, while both setters call
                        // whichever package is active when they are used.
                        _activeContents.Add(new PackageEntryVM(
                            this, entry, 
                            ActivePackage.IsRoot(entry.Name), 
                            ActivePackage.IsAttached(entry.Name),
                            (name, value) => ActivePackage.SetRoot(name, value),
                            (name, value) => ActivePackage.SetAttached(name, value)));
                    }
                }
            }));
        }

        private void SynchronizePackageChanges(object s, NotifyCollectionChangedEventArgs e)
        {
            ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        int count = e.NewItems.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // Items go to NewStartingIndex + i and are appended when that index is
                            // past the mirror's end, e.g. start 3 with two items and a mirror of 3
                            // appends both.
                            int insertIndex = e.NewStartingIndex + i;
                            var vm = new PackageEntryVM(this, (IPackageEntry)e.NewItems[i], 
                                ActivePackage.IsRoot(((IPackageEntry)e.NewItems[i]).Name),
                                ActivePackage.IsAttached(((IPackageEntry)e.NewItems[i]).Name),
                                (name, value) => ActivePackage.SetRoot(name, value),
                                (name, value) => ActivePackage.SetAttached(name, value));
                            if (insertIndex >= _activeContents.Count)
                            {
                                _activeContents.Add(vm);
                            }
                            else
                            {
                                _activeContents.Insert(insertIndex, vm);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        count = e.OldItems.Count;
                        // Removal runs only when the whole range fits in the mirror; otherwise
                        // nothing is removed.
                        if (_activeContents.Count >= count + e.OldStartingIndex)
                        {
                            // Removes from the highest index down so lower indices stay valid,
                            // e.g. start 2 with two items removes index 3 and then index 2.
                            for (int i = e.OldStartingIndex + count - 1; i >= e.OldStartingIndex; i--)
                            {
                                _activeContents.RemoveAt(i);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        _activeContents.Clear();
                        break;
                    // Move and Replace changes are not mirrored.
                    default:
                        break;
                }
            }));
        }
    }
}
