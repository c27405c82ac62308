/*
 * Holds the package being edited and mirrors its entry list into PackageEntryVM objects for the
 * view. The active PackageModel's Contents collection is watched: each add, remove or reset is
 * replayed on the dispatcher into ActiveContents, and replacing ActivePackage rebuilds that list.
 * Edits pass through to the PackageModel, whose change events then update the view models.
 * Publishing copies the package file into a folder named by an environment variable.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using TDPManager.Services;
using TDPManager.TDP;

namespace TDPManager.Model
{
    internal class TDPModel
    {
        #region Data members
        private const string PublishEnvVar = "TDP_PUBLISH_PATH";
        private readonly IDispatcherService _dispatcher;
        private readonly bool _isPublishMode;
        private readonly string _publishPath;
        private PackageModel _activePackage;
        private ObservableCollection<PackageEntryVM> _activeContents = new ObservableCollection<PackageEntryVM>();
        #endregion

        #region Constructors
        public TDPModel(IDispatcherService dispatcher)
        {
            _dispatcher = dispatcher;
            _publishPath = Environment.GetEnvironmentVariable(PublishEnvVar);
            // Publish mode needs the variable to be set and to name an existing directory; it is
            // fixed for the object's lifetime.
            _isPublishMode = !String.IsNullOrEmpty(_publishPath) && Directory.Exists(_publishPath);

            var tdpDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _activePackage = new PackageModel(Path.Combine(tdpDir, "NewPackage.tdp"), true);
            _activePackage.Contents.CollectionChanged += SynchronizePackageChanges;
        }
        #endregion

        #region Public properties
        public bool IsPublishMode { get { return _isPublishMode; } }
        public PackageModel ActivePackage
        {
            get { return _activePackage; }
            // Moves the change subscription from the old package to the new one before rebuilding,
            // so events from a replaced package no longer reach ActiveContents.
            set
            {
                if (_activePackage != null)
                {
                    _activePackage.Contents.CollectionChanged -= SynchronizePackageChanges;
                }

                _activePackage = value;

                if (_activePackage != null)
                {
                    _activePackage.Contents.CollectionChanged += SynchronizePackageChanges;
                }

                UpdateContents();
            }
        }

        public ObservableCollection<PackageEntryVM> ActiveContents { get { return _activeContents; } }
        #endregion

        #region Operations
        public void NewPackage()
        {
            var tdpDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ActivePackage = new PackageModel(Path.Combine(tdpDir, "NewPackage.tdp"), true);
        }

        /// <summary>
        /// Returns false when the name is already in the package; a directory path goes through
        /// AddDirectory with an empty second argument, and any other path through AddFile.
        /// </summary>
        public bool AddFileToContents(string file)
        {
            if (ActivePackage.Contains(file))
            {
                return false;
            }

            if (Directory.Exists(file))
            {
                return ActivePackage.AddDirectory(file, "");
            }

            return ActivePackage.AddFile(file);
        }

        /// <summary>
        /// Saving is offered only when a package exists and holds at least one entry.
        /// </summary>
        public bool CanSaveContents() { return _activePackage != null && _activePackage.Contents.Count > 0; }

        public void ExtractActiveContents(string path)
        {
            ActivePackage.ExtractFiles(path);
        }

        public void DeleteEntry(PackageEntryVM entry)
        {
            ActivePackage.Remove(entry.Name);
        }

        /// <summary>
        /// Copies the package file, under its own file name, into the publish folder. Returns an
        /// empty string on success or the exception message on failure; File.Copy does not
        /// overwrite, so an existing target yields a message.
        /// </summary>
        public string PublishContents()
        {
            var targetFile = Path.Combine(_publishPath, Path.GetFileName(ActivePackage.FileName));
            try
            {
                File.Copy(ActivePackage.FileName, targetFile);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return String.Empty;
        }
        #endregion

        #region Helper methods
        private void UpdateContents()
        {
            // Rebuilds the whole list on the UI thread. Each view model gets the entry's current
            // root and attached flags, plus callbacks that write changes back through
            // ActivePackage.
            _dispatcher.BeginInvoke(() =>
            {
                _activeContents.Clear();
                if (_activePackage != null)
                {
                    foreach (var entry in _activePackage.Contents)
                    {
                        _activeContents.Add(new PackageEntryVM(entry,
                                                               ActivePackage.IsRoot(entry.Name),
                                                               ActivePackage.IsAttached(entry.Name),
                                                               (name, value) => ActivePackage.SetRoot(name, value),
                                                               (name, value) => ActivePackage.SetAttached(name, value)));
                    }
                }
            });
        }

        /// <summary>
        /// Replays one collection change onto ActiveContents on the UI thread so both lists keep
        /// the same order; actions other than Add, Remove and Reset leave it unchanged.
        /// </summary>
        private void SynchronizePackageChanges(object s, NotifyCollectionChangedEventArgs e)
        {
            _dispatcher.BeginInvoke(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var addCount = e.NewItems.Count;
                        for (var i = 0; i < addCount; ++i)
                        {
                            var index = e.NewStartingIndex + i;
                            var vm = new PackageEntryVM((IPackageEntry)e.NewItems[i],
                                                        ActivePackage.IsRoot(((IPackageEntry)e.NewItems[i]).Name),
                                                        ActivePackage.IsAttached(((IPackageEntry)e.NewItems[i]).Name),
                                                        (name, value) => ActivePackage.SetRoot(name, value),
                                                        (name, value) => ActivePackage.SetAttached(name, value));
                            // Items go to NewStartingIndex plus their offset, appended when that
                            // lies past the end; for example two items added at index 3 of a
                            // 3-item list are appended as positions 3 and 4.
                            if (index >= _activeContents.Count)
                            {
                                _activeContents.Add(vm);
                            }
                            else
                            {
                                _activeContents.Insert(index, vm);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var rmvCount = e.OldItems.Count;
                        // Removal runs only if the range fits the current list. It goes from the
                        // highest index down so earlier positions do not shift: removing 2 items
                        // from index 1 deletes index 2, then 1.
                        if (_activeContents.Count >= rmvCount + e.OldStartingIndex)
                        {
                            for (var i = e.OldStartingIndex + rmvCount - 1; i >= e.OldStartingIndex; i--)
                            {
                                _activeContents.RemoveAt(i);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        _activeContents.Clear();
                        break;
                }
            });
        }
        #endregion
    }
}
