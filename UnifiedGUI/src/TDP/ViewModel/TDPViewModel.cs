/*
 * View model for a panel that lists packages, shows the entries of the active one, and lets the
 * user create, delete, rename, extract and copy packages and add or remove entries. Files dropped
 * from the desktop or from another view are added to the active package's contents. Most model
 * operations that change or read packages run on the thread pool. Before queuing, the code sets
 * Status and sets IsReady to false, and each job sets IsReady back to true in a finally block,
 * while most command can-execute checks read _isReady. The widths of the two split panes are read
 * from and written to ServiceLocator.Property under fixed keys.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;

using UnifiedGUI.Model;
using UnifiedGUI.Services;
using UnifiedGUI.Framework;

using UnifiedGUI.TDP.Model;

namespace UnifiedGUI.TDP.ViewModel
{
    class TDPViewModel
        : PropertyNotifyBase
        , ISplitPanel
        , IDropHandler
        , ViewExtensions.IDragSource
    {
        #region Private Data

        /// <summary>
        /// Keys for the stored pane widths. The constructor's defaults of 1 and 3 give a 1:3 star
        /// ratio, a quarter list and three quarters contents, until the user moves the splitter.
        /// </summary>
        private const string LIST_SPLIT     = "TDP.ListSize";
        private const string CONTENTS_SPLIT = "TDP.ContentsSize";

        readonly TDPModel _model;

        private string _status;

        /// <summary>
        /// Nothing in this class adds to _selectedPackages. Its count drives IsPackageActive and
        /// GetDragData, and _selectedFiles is the input to RemoveSelectedEntries.
        /// </summary>
        private readonly ObservableCollection<PackageModel> _selectedPackages = new ObservableCollection<PackageModel>();
        private readonly ObservableCollection<PackageEntryVM> _selectedFiles = new ObservableCollection<PackageEntryVM>();

        private RelayCommand _addPackageCommand;
        private RelayCommand _deletePackageCommand;
        private RelayCommand _removeEntryCommand;

        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _cancelCommand;

        private GridLength _packageListWidth;
        private GridLength _packageContentsWidth;

        /// <summary>
        /// Starts true. Each background job clears it before queuing and restores it in finally.
        /// </summary>
        private bool _isReady = true;

        #endregion

        #region Constructor

        public TDPViewModel(TDPModel model)
        {
            _model = model;

            // Only the numeric part is stored, and it is always rebuilt as Star. For example,
            // stored values 2 and 3 give panes of 40% and 60%.
            _packageListWidth = new GridLength(ServiceLocator.Property.Get<double>(LIST_SPLIT, 1), GridUnitType.Star);
            _packageContentsWidth = new GridLength(ServiceLocator.Property.Get<double>(CONTENTS_SPLIT, 3), GridUnitType.Star);

            // IsPackageActive depends on the selection count, so any add, remove or clear of the
            // selection re-raises it.
            _selectedPackages.CollectionChanged += 
                    new NotifyCollectionChangedEventHandler((s, e) => 
                    { OnPropertyChanged("IsPackageActive"); });
        }

        #endregion

        #region Interface Properties

        public GridLength PackageListSplitLength
        {
            get => _packageListWidth;
            // Persists only the Value, dropping the unit type, and raises no change notification.
            set
            {
                _packageListWidth = value;
                ServiceLocator.Property.Set<double>(LIST_SPLIT, _packageListWidth.Value);
            }
        }

        public GridLength ActivePackageContentsSplitLength
        {
            get => _packageContentsWidth;
            set
            {
                _packageContentsWidth = value;
                ServiceLocator.Property.Set<double>(CONTENTS_SPLIT, _packageContentsWidth.Value);
            }
        }

        public ObservableCollection<PackageModel> Packages => _model.Packages;

        public ObservableCollection<PackageModel> SelectedPackages => _selectedPackages;
        
        public PackageModel ActivePackage
        {
            get
            {
                return _model.ActivePackage;
            }
            set
            {
                // Acts only on a different package. The model assignment runs on a pool thread, so
                // the getter keeps returning the old package until it finishes. The four
                // notifications are raised from that pool thread. Any exception is reported in a
                // dialog, and IsReady is restored in finally.
                if (_model.ActivePackage != value)
                {
                    Status = "Processing package...";
                    IsReady = false;
                    ThreadPool.QueueUserWorkItem((o) =>
                    {
                        try
                        {
                            _model.ActivePackage = value;
                            OnPropertyChanged("ActivePackage");
                            OnPropertyChanged("IsPackageActive");
                            OnPropertyChanged("ActivePackageName");
                            OnPropertyChanged("PackageContents");
                        }
                        catch (Exception ex)
                        {
                            ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                                $"Could not open package:\n\n{ex.Message}");
                        }
                        finally
                        {
                            IsReady = true;
                        }
                    });
                }
            }
        }

        public bool IsPackageActive
        {
            get
            {
                // True only when exactly one package is selected and the model has an active
                // package.
                return (_selectedPackages.Count == 1) && (ActivePackage != null);
            }
        }

        public string ActivePackageName
        {
            get
            {
                if (_model.ActivePackage != null)
                {
                    return _model.ActivePackage.Name;
                }
                else return string.Empty;
            }
            // The rename goes to the model's active package. The notification is raised after
            // success or failure, so the view re-reads the name and shows the unchanged name after
            // a failed rename.
            set
            {
                try
                {
                    _model.ActivePackage.Rename(value);
                }
                catch (Exception ex)
                {
                    ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                        $"Could not rename package:\n[{_model.ActivePackage.FileName}]\n\n{ex.Message}");
                }
                this.OnPropertyChanged("ActivePackageName");
            }
        }

        public ObservableCollection<PackageEntryVM> PackageContents => _model.ActiveContents;

        public ObservableCollection<PackageEntryVM> SelectedFiles => _selectedFiles;

        public string Status
        {
            get => _status;
            private set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool IsReady
        {
            get => _isReady;
            private set
            {
                _isReady = value;
                OnPropertyChanged("IsReady");
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Has no setter of its own. The IsReady setter raises IsBusy as well.
        /// </summary>
        public bool IsBusy { get => !_isReady; }


        #endregion

        #region Interface Commands

        public RelayCommand AddPackageCommand
        {
            get
            {
                if (_addPackageCommand == null)
                {
                    _addPackageCommand = new RelayCommand((p) =>
                    {
                        // The new package goes through the ActivePackage setter, which queues the
                        // switch. The extra notification fires at once, before that background
                        // assignment completes.
                        this.ActivePackage = _model.AddNewPackage();
                        this.OnPropertyChanged("ActivePackage");
                    },
                    (p) =>
                    {
                        return this._isReady;
                    });
                }
                return _addPackageCommand;
            }
        }

        public RelayCommand DeletePackageCommand
        {
            get
            {
                if (_deletePackageCommand == null)
                {
                    _deletePackageCommand = new RelayCommand((p) =>
                    {
                        // Deletes the active package, not every selected package.
                        this.RemovePackage(this.ActivePackage);
                    },
                    (p) =>
                    {
                        return _isReady && (this.ActivePackage != null);
                    });
                }
                return _deletePackageCommand;
            }
        }

        public RelayCommand RemoveEntryCommand
        {
            get
            {
                if (_removeEntryCommand == null)
                {
                    _removeEntryCommand = new RelayCommand((p) =>
                    {
                        this.RemoveSelectedEntries();
                    },
                    (p) =>
                    {
                        return _isReady && (_selectedFiles.Count > 0);
                    });
                }
                return _removeEntryCommand;
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand((p) =>
                    {
                        // A null or non-PackageModel parameter becomes null here, and SaveContents
                        // then falls back to the active package.
                        this.SaveContents(p as PackageModel);
                    },
                    (p) =>
                    {
                        return _isReady && _model.CanSaveContents();
                    });
                }
                return _saveCommand;
            }
        }

        public RelayCommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand((p) =>
                    {
                        this.SaveAs(p as PackageModel);
                    },
                    (p) =>
                    {
                        return _isReady && _model.CanSaveContents();
                    });
                }
                return _saveAsCommand;
            }
        }
           
        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand((p) =>
                    {
                        // Sets the active package's Cancel flag. The can-execute check does not
                        // read _isReady, so cancelling stays available while a job runs. It is
                        // disabled once the flag is set, and nothing in this class clears it.
                        _model.ActivePackage.Cancel = true;
                    },
                    (p) =>
                    {
                        return (_model.ActivePackage != null) && !_model.ActivePackage.Cancel;
                    });
                }
                return _cancelCommand;
            }
        }
        


        #endregion

        #region Interface Data

        /// <summary>
        /// Also used as the title of every error dialog raised here.
        /// </summary>
        public string Name => "Technical Data Package";

        public string Image => "pack://Application:,,,/UnifiedGUI;component/Images/pack_3_16.png";

        #endregion

        #region Interface Methods

        /// <summary>
        /// Recognises only a single argument whose string form is "GetActiveTDP" and returns the
        /// active package's file name. All other input, or no active package, gives null.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
            if (args.Length == 1)
            {
                if (args[0].ToString() == "GetActiveTDP")
                {
                    if (this.ActivePackage != null)
                    {
                        return this.ActivePackage.FileName;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the default null format yields data: the file names of the selected packages, in
        /// selection order. Any other format returns null.
        /// </summary>
        public object GetDragData(string format = null)
        {
            string[] result = null;
            if (format == null)
            {
                result = new string[_selectedPackages.Count];
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = _selectedPackages[i].FileName;
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the default effect only for a FileDrop payload that is a string array or
        /// IExternalViewData, and marks every drag-over as handled.
        /// </summary>
        public void DragOverEvent(object sender, DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop);
            if (!(data is string[]) && !(data is IExternalViewData))
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        public void DropEvent(object sender, DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop);
            // Two payloads are accepted: plain file paths, and data from another view that is
            // first turned into a file.
            if (data is string[])
            {
                var files = data as string[];
                if (files != null)
                {
                    Status = "Adding files to package...";
                    IsReady = false;
                    ThreadPool.QueueUserWorkItem( (o) =>
                    {
                        try
                        {
                            // Files are added in order. If the model returns false, the loop stops
                            // after one dialog. If it throws, the failure is only logged and the
                            // next file is tried. For example, dropping a, b and c where b returns
                            // false never tries c, but if b throws, c is still added.
                            foreach (var file in files)
                            {
                                try
                                {
                                    if (!_model.AddFileToContents(file))
                                    {
                                        ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                                            $"Could not add file:\n[{file}]\n\nto package:\n[{_model.ActivePackage.FileName}]\n\n{_model.LastError}");
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ServiceLocator.Log.Debug($"Failed to add file: {ex.Message}");
                                }
                            }
                        }
                        finally
                        {
                            IsReady = true;
                        }
                    });
                }
            }
            else if (data is IExternalViewData)
            {
                var viewData = data as IExternalViewData;
                // Runs on the calling thread before any background work. The other view is
                // expected to return a file path; a null or non-string result adds nothing.
                var path = ServiceLocator.ViewPanel.ShowView(viewData.Name, false, new object[] { viewData.Data }) as string;
                if (path != null)
                {
                    Status = "Adding file to package...";
                    IsReady = false;
                    ThreadPool.QueueUserWorkItem( (o) =>
                    {
                        try
                        {
                            if (!_model.AddFileToContents(path))
                            {
                                ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                                       $"Could not add file:\n[{path}]\n\nto package:\n[{_model.ActivePackage.FileName}]\n\n{_model.LastError}");
                            }

                            // A file under the temp path is deleted after the add attempt, whether
                            // or not the add succeeded.
                            if (path.StartsWith(Paths.TempPath))
                            {
                                File.Delete(path);
                            }
                        }
                        finally
                        {
                            IsReady = true;
                        }
                    });
                }
            }
        }
        #endregion

        #region Private Methods

        private void RemovePackage(PackageModel package)
        {
            // The deleted package may have been the active one, so the properties derived from it
            // are re-raised.
            _model.DeletePackage(package);

            OnPropertyChanged("IsPackageActive");
            OnPropertyChanged("ActivePackageName");
        }

        private void RemoveSelectedEntries()
        {
            Status = "Removing entries from package...";
            IsReady = false;
            // The selection is copied to an array and cleared on the calling thread. The
            // background loop then works on a fixed snapshot instead of the observable collection.
            PackageEntryVM[] entries = new PackageEntryVM[_selectedFiles.Count];
            _selectedFiles.CopyTo(entries, 0);
            _selectedFiles.Clear();
            ThreadPool.QueueUserWorkItem( (o) =>
            {
                bool error = false;
                try
                {
                    // Every entry is tried even after a failure. A single dialog at the end
                    // reports only the model's last error.
                    foreach (var entry in entries)
                    {
                        if (!_model.DeleteEntry(entry))
                        {
                            error = true;
                        }
                    }
                    if (error)
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                            $"Could not remove entries from package:\n[{_model.ActivePackage.FileName}]\n\n{_model.LastError}");
                    }
                }
                finally
                {
                    IsReady = true;
                }
            });
        }

        private void SaveContents(PackageModel package)
        {
            // A null package falls back to the active package.
            if (package == null) package = this.ActivePackage;

            string dirName = "";

            // dirName starts empty and is filled by the dialog through ref. Only a true result
            // starts the extraction.
            if (ServiceLocator.Dialog.ShowBrowsePathDialog(this, "Choose a directory to extract into", ref dirName) == true)
            {
                Status = "Extracting contents of package...";
                IsReady = false;
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        _model.SavePackageContents(package, dirName);
                    }
                    catch (Exception ex)
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, Name,
                            $"Could not extract contents of package into:\n[{dirName}]\n\n{ex.Message}");
                    }
                    finally
                    {
                        IsReady = true;
                    }
                });
            }
        }

        private void SaveAs(PackageModel package)
        {
            if (package == null) package = this.ActivePackage;

            // The save dialog is pre-filled with the current file name. Unlike the other
            // operations, the copy runs on the calling thread and does not change Status or
            // IsReady.
            var fileName = package.FileName;

            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Save the TDP file", ref fileName, "Technical Data Packages|*.tdp") == true)
            {
                _model.Copy(package, fileName);
            }
        }

        #endregion
    }
}
