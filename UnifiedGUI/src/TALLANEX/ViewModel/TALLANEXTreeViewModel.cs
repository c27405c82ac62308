/*
 * Presents the product-structure panel by wrapping an IDXNTreeModel. It re-raises the model's
 * property changes, with extra notifications for values derived from them, and exposes cached
 * commands whose enabled state the model decides. Requests reach it through ProcessArgs,
 * drag-and-drop handlers, node clicks and command bindings. Anything that replaces the viewed
 * structure first offers to save unsaved changes, where Cancel aborts, No discards and Yes saves.
 * The model owns the selection, and _selectedPSOFile follows it. The panel also drives export,
 * node properties and an external XR launch script.
 */
using System;
using System.Linq;
using UnifiedGUI.Model;
using UnifiedGUI.TALLANEX.Model;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System.Windows.Input;
using UnifiedGUI.Services;
using UnifiedGUI.Framework;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Security;
using System.Management;
using System.Diagnostics;
using System.Threading;

namespace UnifiedGUI.TALLANEX.ViewModel
{
    /// <summary>
    /// Serves as an ISplitPanel: Name and Image describe the panel, and ProcessArgs receives its
    /// requests.
    /// </summary>
    class TALLANEXTreeViewModel : PropertyNotifyBase, ISplitPanel
    {
        /// <summary>
        /// Set once in the constructor and never replaced; nearly every property and command reads
        /// or acts through it.
        /// </summary>
        private readonly IDXNTreeModel _model;
        /// <summary>
        /// Created on the first find request and reused afterwards; an open find dialog is closed
        /// when the model's selection changes.
        /// </summary>
        private FindDialogViewModel _findViewModel;
        /// <summary>
        /// Local copy of the model's selection. After a cancelled change it briefly holds the
        /// rejected value until the deferred reset in the setter restores it.
        /// </summary>
        private Object _selectedPSOFile;
        /// <summary>
        /// These command fields start null and are filled on first access to their property, so
        /// each binding gets the same instance.
        /// </summary>
        private RelayCommand _findDialogCommand;
        private RelayCommand _exportCommand;
        private RelayCommand _exportNodeCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _addFileCommand;
        private RelayCommand _cutCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _pasteCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _openCommand;
        private RelayCommand _propertiesCommand;
        private RelayCommand _centreCommand;
        private RelayCommand _visibilityCommand;
        private RelayCommand _stopCommand;
        private RelayCommand _selectCommand;
        private RelayCommand _xrCommand;

        /// <summary>
        /// Carries the selection cast to IActivityModel, so the argument is null when the selected
        /// entry is not an activity.
        /// </summary>
        public event EventHandler<ActivityChangedEventArgs> ActivityChanged;

        /// <summary>
        /// Computed once at construction from the licence; in this class it only disables the find
        /// command.
        /// </summary>
        public bool IsViewOnly { get; private set; }

        /// <summary>
        /// Stays at the default Visible unless the constructor hides it.
        /// </summary>
        public Visibility XRExists { get; set; }

        public TALLANEXTreeViewModel(IDXNTreeModel model)
        {
            _model = model;
            _selectedPSOFile = _model.SelectedPSOFile;
            // This handler is never removed, so the model keeps a reference to this view model for
            // as long as the model lives.
            _model.PropertyChanged += (s, e) =>
                                          {
                                              if (e.PropertyName == "SelectedPSOFile")
                                              {
                                                  if (_findViewModel != null)
                                                  {
                                                      // Only the dialog is closed; _findViewModel is kept
                                                      // and shown again by ShowFindDialog.
                                                      ServiceLocator.Dialog.CloseView(_findViewModel);
                                                  }
                                                  _selectedPSOFile = _model.SelectedPSOFile;
                                                  if (ActivityChanged != null)
                                                  {
                                                      ActivityChanged(this, new ActivityChangedEventArgs(_selectedPSOFile as IActivityModel));
                                                  }
                                              }
                                              // IsLoadingComponents has no matching property here,
                                              // so it is turned into the two properties that
                                              // depend on it instead of being forwarded.
                                              if (e.PropertyName == "IsLoadingComponents")
                                              {
                                                  OnPropertyChanged("IsLoading");
                                                  OnPropertyChanged("IsNotLoading");
                                              }
                                              else
                                              {
                                                  // Every other name, including SelectedPSOFile,
                                                  // IsLoadingStructure, IsViewing and MainImage, is
                                                  // re-raised unchanged so bindings to the matching
                                                  // pass-through properties refresh.
                                                  OnPropertyChanged(e.PropertyName);
                                              }
                                              // IsLoadingStructure feeds the loading flags,
                                              // IsEmpty, IsConverting and LoadMessage, so all of
                                              // them are re-raised together.
                                              if (e.PropertyName == "IsLoadingStructure")
                                              {
                                                  OnPropertyChanged("IsLoading");
                                                  OnPropertyChanged("IsNotLoading");
                                                  OnPropertyChanged("IsNotLoadingStructure");
                                                  OnPropertyChanged("IsEmpty");
                                                  OnPropertyChanged("IsConverting");
                                                  OnPropertyChanged("LoadMessage");
                                                  return;
                                              }
                                              // IsViewing also changes IsEmpty, IsConverting and
                                              // LoadMessage.
                                              if(e.PropertyName == "IsViewing")
                                              {
                                                  OnPropertyChanged("IsEmpty");
                                                  OnPropertyChanged("IsConverting");
                                                  OnPropertyChanged("LoadMessage");
                                                  return;
                                              }
                                              // The MainImage property itself was forwarded above;
                                              // here its two derived flags are refreshed.
                                              if (e.PropertyName == "MainImage") 
                                              {
                                                  OnPropertyChanged("HasImage");
                                                  OnPropertyChanged("UseDefaultImage");             
                                              }
                                          };
            IsViewOnly = !LicenseManager.HasTALLANEXLicense;

            // The XR button needs two things: the script named by the Solrelia.XRCommand property
            // must exist, and the launcher environment variable must be set. File.Exists gives
            // false for a null or empty path, so a missing property also hides the button.
            bool isXRCommandValid = System.IO.File.Exists(ServiceLocator.SolreliaProps.GetProperty("Solrelia.XRCommand"));

            if (!isXRCommandValid)
            {
                XRExists = Visibility.Hidden;
            }
            else
            {

                // This is the same variable that LaunchXR reads; environment variable names are
                // not case-sensitive on Windows.
                string binLauncherPath = Environment.GetEnvironmentVariable("TSBINLAUNCHERPATH");
                if (string.IsNullOrWhiteSpace(binLauncherPath))
                {
                    XRExists = Visibility.Hidden;
                    ServiceLocator.Log.Information("XR Command exists, but TSBINLAUNCHERPATH environment variable not set.");
                }
                else
                {
                    // Nothing is assigned here, so XRExists keeps its default Visible.
                    ServiceLocator.Log.Information("Loaded ContosoXR button");
                }
            }
        }

        public string Name
        {
            get { return "Product Structure"; }
        }

        public string Image
        {
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/assembly_structure_16.png"; }
        }

        public bool HasImage
        {
            get { return !UseDefaultImage; }
        }

        public bool UseDefaultImage
        {
            // Both a null and an empty model image count as no image.
            get { return String.IsNullOrEmpty(_model.MainImage); }
        }

        /// <summary>
        /// Falls back to the panel icon. For example, with _model.MainImage empty, HasImage is
        /// false and the pack URI from Image is returned.
        /// </summary>
        public String MainImage
        {
            get 
            {
                if (!HasImage)
                {
                    return Image;
                }
                return _model.MainImage;
            }
        }

        public String LogoImage
        {
            get { return "/UnifiedGUI;component/Images/TSLogo.png"; }
        }

        /// <summary>
        /// Single entry point for panel requests. String verbs are checked first: "GetActivity",
        /// "Remove", "GetSaveAsWorker", "Export" with an int[] of ids, and "ViewerSettings". A
        /// TALLANEXTreeNode shows its properties and a DragEventArgs asks whether a drop is allowed. Any
        /// other 1- or 2-element argument set is treated as something to view, which discards the
        /// current structure. Null or other lengths return null.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
	        // A null argument array skips everything and ends up returning null.
	        if(args != null)
            {
                if(args.Length == 1 || args.Length == 2)
                {
                    if(args.Length == 1 && args[0] is string)
                    {
                        if((args[0] as string) == "GetActivity")
                        {
                            return _selectedPSOFile;
                        }
                        else if((args[0] as string) == "Remove")
                        {
                            // With unsaved changes, answering No leaves the current selection in
                            // place and returns false. With no changes or a Yes answer, the
                            // selection moves to the first entry of PSOFiles.
                            if(_model.CanSave() && !ServiceLocator.Dialog.ShowYesNoMessage(this, "Structure Modified", "The assembly structure has been modified.\n\nAssembly: " + (_selectedPSOFile as IActivityModel).DisplayName + "\n\nAre you sure you want to remove the assembly?"))
                            {
                                return false;
                            }
                            _selectedPSOFile = PSOFiles[0];
                            // Assigns to the model directly rather than through SelectedPSOFile,
                            // so the save prompt is not shown a second time.
                            _model.SelectedPSOFile = _selectedPSOFile;
                            return true;
                        }
                    }
                    if(args.Length == 2 && args[0] is string && args[1] is string)
                    {
                        if((args[0] as string) == "GetSaveAsWorker")
                        {
                            // Returns the model's save worker for the path given as the second
                            // string; the caller decides how to run it.
                            return _model.GetSaveAsWorker(args[1] as string);
                        }
                    }

                    // Export with an id array has no node, so ShowExportDialog receives null for
                    // it and non-null ids.
                    if(args.Length == 2 && args[0] is string && args[1] is int[] && (args[0] as string) == "Export")
                    {
                        ShowExportDialog(null, (int[])args[1]);
                        return null;
                    }

                    // Any single string other than the verbs handled here falls through to the
                    // viewing code and is treated as a file path, as is a string pair whose first
                    // element is not GetSaveAsWorker. For example, ("C:\\a.step") opens that file.
                    if (args.Length == 1 && args[0] is TALLANEXTreeNode)
                    {
                        ShowProperties(args[0] as TALLANEXTreeNode);
                        return null; 
                    }
                    if (args.Length == 1 && (args[0] as string) == "ViewerSettings")
                    {
                        ShowViewerSettings();
                        return null;
                    }

                    // Drag queries return a bool rather than null.
                    if (args.Length == 1 && args[0] is DragEventArgs)
                    {
                        return CanDropInView(args[0] as DragEventArgs);
                    }

                    // Everything that reaches this point replaces the viewed structure. Cancel
                    // (null) aborts with nothing changed. Yes saves through a progress dialog, and
                    // viewing then goes ahead whatever the save result was.
                    if (_model.CanSave())
                    {
                        bool? result = ServiceLocator.Dialog.ShowYesNoCancelMessage(this, "Changes not saved", "The assembly structure has been modified.\nDo you want to save the changes?");
                        if(result == null)
                        {
                            //Cancel so return
                            return null;
                        }
                        if(result == true)
                        {
                            OnSaveTree();
                        }
                    }

                    // Only the first argument decides what is viewed; a second argument is ignored
                    // here.
                    if (args[0] is IActivityModel)
                    {
                        string message;
                        if (!_model.ViewActivity(args[0] as IActivityModel, out message))
                        {
                            ServiceLocator.Dialog.ShowErrorMessage(this, "Could not view structure", message);
                        }
                    }
                    else if (args[0] is IExternalViewData)
                    {
                        // Hands the data to another panel, named by the external data itself,
                        // instead of viewing it here.
                        ServiceLocator.ViewPanel.ShowView((args[0] as IExternalViewData).Name, false, new object[] { (args[0] as IExternalViewData).Data });
                    }
                    else if (args[0] is string)
                    {
                        string message;
                        if (!_model.ViewFile(args[0] as string, out message))
                        {
                            ServiceLocator.Dialog.ShowErrorMessage(this, "Could not view structure", message);
                        }
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Invalid arguments for Product Structure view", "Unknown argument type: " + (args[0].GetType()));
                    }
                }
            }
	        return null;
        }

        public bool IsViewing 
        { 
            get { return _model.IsViewing; } 
        }

        public ObservableCollection<Object> PSOFiles
        {
            get { return _model.PSOFiles; }
        }

        public Object SelectedPSOFile
        {
            set
            {
                // The same three-way save prompt as in ProcessArgs, but here Cancel must also undo
                // the selection already made in the bound control.
                if (_model.CanSave())
                {
                    bool? result = ServiceLocator.Dialog.ShowYesNoCancelMessage(this, "Changes not saved", "The assembly structure has been modified.\nDo you want to save the changes?");
                    if (result == null)
                    {
                        //Cancel so return
                        _selectedPSOFile = value;
                        // The new value is held first, and the old one is restored only after the
                        // current binding update has finished. Raising the change later lets the
                        // bound control show the previous selection again.
                        ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectedPSOFile = _model.SelectedPSOFile;
                            OnPropertyChanged("SelectedPSOFile");
                        }));
                        return;
                    }
                    if (result == true)
                    {
                        OnSaveTree();
                    }
                    
                }
                // On Yes, No or with nothing unsaved, the model takes the new selection;
                // _selectedPSOFile is not set here and follows through the constructor's handler.
                _model.SelectedPSOFile = value;
                if (ActivityChanged != null)
                {
                    ActivityChanged(this, new ActivityChangedEventArgs(value as IActivityModel));
                }
            }
            get { return _selectedPSOFile; }
        }

        public bool ShowOnViewerLoad 
        {
            get { return _model.ShowOnViewerLoad; }
            set { _model.ShowOnViewerLoad = value; }
        }

        public bool IsEmpty
        {
            // Truth table: not viewing and not loading gives IsEmpty; not viewing and loading the
            // structure gives IsConverting; while viewing both are false.
            get { return !_model.IsViewing && !_model.IsLoadingStructure; }
        }

        public bool IsConverting
        {
            get { return !_model.IsViewing && _model.IsLoadingStructure; }
        }


        public bool IsLoadingStructure
        {
            get { return _model.IsLoadingStructure; }
        }

        public bool IsLoading
        {
            // True during either loading stage, structure or components.
            get { return _model.IsLoadingStructure || _model.IsLoadingComponents; }
        }

        public String LoadMessage
        {
            get
            {
                // IsConverting is a narrower case of IsLoadingStructure, so it has to be checked
                // first. Example: IsViewing false with the structure loading gives "Translating
                // CAD data", while IsViewing true with the structure loading gives "Reading
                // Product Structure...". Any other state, including no load at all, gives "Loading
                // Components".
                if (IsConverting)
                {
                    return "Translating CAD data";
                }
                if(IsLoadingStructure)
                {
                    return "Reading Product Structure...";
                }
                return "Loading Components";
            }
        }

        public bool IsNotLoadingStructure
        {
            get { return !_model.IsLoadingStructure; }
        }

        public bool IsNotLoading
        {
            get { return !IsLoading; }
        }

        public Double ComponentPercent
        {
            get { return _model.ComponentPercent; }
        }


        public String LoadingActivity
        {
            get 
            {
                // Gives an empty string while there is no loading activity, so bindings never
                // receive null.
                if (_model.LoadingActivity != null)
                {
                    return _model.LoadingActivity.DisplayName;
                }
                return "";
            }
        }

        public ObservableCollection<TALLANEXTreeNode> TALLANEXTree
        {
            get
            {
                return _model.TALLANEXTree;
            }
        }

        public ICommand ExportNodeCommand
        {
            get
            {
                if (_exportNodeCommand == null)
                {
                    // The parameter is the node to export; a parameter that is not a
                    // TALLANEXTreeNode becomes null, and the export is then not tied to a node.
                    _exportNodeCommand = new RelayCommand(param => ShowExportDialog(param as TALLANEXTreeNode),
                                                           param => _model.CanExport());
                }

                return _exportNodeCommand;
            }
        }

        public ICommand FindDialogCommand
        {
            get
            {
                if (_findDialogCommand == null)
                {
                    // Needs both a licence (not view-only) and a loaded structure.
                    _findDialogCommand = new RelayCommand(param => ShowFindDialog(),
                                                           param => !IsViewOnly && _model.HasStructure());
                }

                return _findDialogCommand;
            } 
        }

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    _exportCommand = new RelayCommand(param => ShowExportDialog(),
                                                           param => _model.CanExport());
                }

                return _exportCommand;
            }
        }

        public ICommand XRCommand
        {
            get
            {
                if (_xrCommand == null)
                {
                    // The model decides whether this command is enabled; whether the button is
                    // shown is decided separately by XRExists.
                    _xrCommand = new RelayCommand(param => LaunchXR(),
                                                           param => _model.CanExporttoXR());
                }

                return _xrCommand;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    // Enabled only while the model reports changes to save.
                    _saveCommand = new RelayCommand(param => OnSaveTree(),
                                                           param => _model.CanSave());
                }

                return _saveCommand;
            }
        }

        public ICommand CancelLoad
        {
            get
            {
                if (_stopCommand == null)
                {
                    // Has no can-execute check, so it is always enabled.
                    _stopCommand = new RelayCommand(param => _model.StopLoading());
                }
                
                return _stopCommand;
            }
        }

        public ICommand AddFileCommand
        {
            get
            {
                if (_addFileCommand == null)
                {
                    // The node parameter controls whether the command is enabled, and
                    // BrowseExternalFile adds the chosen file under that node.
                    _addFileCommand = new RelayCommand(param => BrowseExternalFile(param),
                                                           param => _model.CanAddExternalFile(param as TALLANEXTreeNode));
                }

                return _addFileCommand;
            }
        }

        public ICommand PasteCommand
        {
            get
            {
                if (_pasteCommand == null)
                {
                    _pasteCommand = new RelayCommand(param =>
                                                         {
                                                             // PasteNode returns false when the clipboard content
                                                             // cannot be pasted; that case is shown as an error
                                                             // instead of being ignored.
                                                             if (!_model.PasteNode(param as TALLANEXTreeNode))
                                                             {
                                                                 ServiceLocator.Dialog.ShowErrorMessage(this, "Paste Node", "The data to paste is not valid.\nThis can occur if the original node has been removed or if the data in the clipboard has an unknown format.");
                                                             }
                                                         },
                                                           param => _model.CanPasteNodes(param as TALLANEXTreeNode));
                }

                return _pasteCommand;
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand(param => _model.CopyNode(param as IDXNTreeNode, true),
                                                           param => _model.CanCopy(param as IDXNTreeNode));
                }

                return _copyCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    // The parameter only controls whether the command is enabled; the delete
                    // itself acts on all highlighted nodes.
                    _deleteCommand = new RelayCommand(param => _model.DeleteHighlightedNodes(),
                                                           param => _model.CanDelete(param as IDXNTreeNode));
                }

                return _deleteCommand;
            }
        }

        public ICommand CutCommand
        {
            get
            {
                if (_cutCommand == null)
                {
                    _cutCommand = new RelayCommand(param => _model.CutNode(param as IDXNTreeNode),
                                                           param => _model.CanCut(param as IDXNTreeNode));
                }

                return _cutCommand;
            }
        }

        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    // Always enabled; OpenExternalFile ignores parameters that are not external
                    // file nodes.
                    _openCommand = new RelayCommand(param => OpenExternalFile(param));
                }

                return _openCommand;
            }
        }

        public ICommand PropertiesCommand
        {
            get
            {
                if (_propertiesCommand == null)
                {
                    _propertiesCommand = new RelayCommand(param => ShowProperties(param as TALLANEXTreeNode));
                }

                return _propertiesCommand;
            }
        }

        public ICommand CentreViewCommand
        {
            get
            {
                if (_centreCommand == null)
                {
                    // Only enabled for nodes that the model reports as viewed.
                    _centreCommand = new RelayCommand(param => _model.Centre(param as TALLANEXTreeNode),
                                                      param => _model.IsViewed(param as TALLANEXTreeNode));
                }

                return _centreCommand;
            }
        }

        /// <summary>
        /// Run by a node's visible check box, which shows IsVisible one way: the model shows or
        /// hides the node and its children in the viewer and sets IsVisible. A shown or mixed
        /// node is hidden by a click, a hidden one shown.
        /// </summary>
        public ICommand VisibilityCommand
        {
            get
            {
                if (_visibilityCommand == null)
                {
                    _visibilityCommand = new RelayCommand(param => _model.SetVisibility(param as IComponentNode, (param as IComponentNode).IsVisible == false));
                }

                return _visibilityCommand;
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                if(_selectCommand == null)
                {
                    _selectCommand = new RelayCommand(param =>
                        {
                            // The parameter must be a string array; each path is passed to the
                            // model in order.
                            string[] paths = (param as string[]);
                            foreach(string path in paths)
                            {
                                _model.SelectFile(path);
                            }
                        });
                }
                return _selectCommand;
            }
        }


        public void FileDropEvent(DragEventArgs e)
        {
            // The event is marked handled only when DoFileDrop reports that it handled the data.
            if (DoFileDrop(e.Data))
            {
                e.Handled = true; 
            }
        }

        public bool CanDropInView(DragEventArgs e)
        {
            // Formats are checked in a fixed order: ACTIVITY first, then EXTERNAL, then a file
            // drop from the shell.
            Object file = e.Data.GetDataPresent("ACTIVITY") ? e.Data.GetData("ACTIVITY") : (e.Data.GetDataPresent("EXTERNAL") ? e.Data.GetData("EXTERNAL") : e.Data.GetData(DataFormats.FileDrop));
            if(file != null)
            {
                if (file is string[])
                {
                    // Only a single file path can be viewed. A drop of two or more paths returns
                    // false even when each one could be viewed.
                    if ((file as string[]).Length == 1)
                    {
                        if (_model.CanViewFile((file as string[])[0]))
                        {
                            return true;
                        }
                    }
                }
                else if (file is IActivityModel)
                {
                    return _model.CanViewActivity(file as IActivityModel);
                }
                else if (file is IExternalViewData)
                {
                    // The external panel is asked itself, through a "CanVisualise" request, and
                    // its answer is cast to bool.
                    return (bool)ServiceLocator.ViewPanel.ShowView((file as IExternalViewData).Name, false, new object[] { "CanVisualise" });
                }
            }
            return false;
        }

        public bool CanDropInNode(DragEventArgs e, IDXNTreeNode node)
        {
            if (node != null && _model.CanAddExternalFile(node))
            {
                // The EXTERNAL format is not considered here. Any string array from ACTIVITY or a
                // file drop is accepted without checking the files one by one, while an activity
                // object gives false.
                Object files = e.Data.GetDataPresent("ACTIVITY") ? e.Data.GetData("ACTIVITY") : e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files is string[])
                {
                    return true;
                }
            }
            return false;
        }

        public void TreeDropEvent(DragEventArgs e, IDXNTreeNode node)
        {
            Object files = e.Data.GetDataPresent("ACTIVITY") ? e.Data.GetData("ACTIVITY") : e.Data.GetData(DataFormats.FileDrop);
            String result = "";
            if(files != null && files is string[])
            {
                if (node != null && _model.CanAddExternalFile(node))
                {
                    // Each path is tried in turn, and failures are collected into one message. For
                    // example, if b.step fails out of a.step and b.step, the dialog shows a single
                    // line naming b.step.
                    foreach (string file in files as string[])
                    {
                        if (!_model.AddExternalFile(node as TALLANEXTreeNode, file))
                        {
                            result += "The following file could not be added: " + file + "\n";
                        }
                    }
                }
                else
                {
                    result = "The node dropped onto does not accept files.";
                }
                e.Handled = true;
            }
            else if (!(files is IActivityModel))
            {
                result = "The items dropped are of an invalid type.";
                e.Handled = true;
            }

            if(!String.IsNullOrEmpty(result))
            {
                ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", result);
            }
        }

        public void NodeClicked(object source, bool isControlPressed)
        {
            // Clicks do nothing while the panel is empty.
            if (!IsEmpty)
            {
                if (source is IComponentNode)
                {
                    // Only nodes loaded in the viewer, or sub-assembly tree nodes, can be
                    // highlighted.
                    if ((source as IComponentNode).IsLoadedInViewer || (source is TALLANEXTreeNode && (source as TALLANEXTreeNode).IsSubAssy))
                    {
                        bool isHighlighted = true;
                        // A plain click on an unhighlighted node clears the other highlights and
                        // then highlights this node alone. A plain click on a highlighted node
                        // clears all highlights and toggles nothing. A Ctrl-click toggles just
                        // this node and leaves the others as they are.
                        if (!isControlPressed)
                        {
                            isHighlighted = !(source as IComponentNode).IsHighlighted;
                            _model.ClearHighlights();
                        }
                        if (isHighlighted)
                        {
                            _model.ToggleHighlight(source as IComponentNode);
                        }
                    }
                }
                else if (source == null)
                {
                    _model.ClearHighlights();
                }
            }
        }
        //return true if it was handled...
        private bool DoFileDrop(IDataObject data)
        {
            // Uses the same format order as CanDropInView. Once data is present, the method
            // returns true even when the user declines a prompt or viewing fails, so the drop
            // counts as handled.
            Object files = data.GetDataPresent("ACTIVITY") ? data.GetData("ACTIVITY") : (data.GetDataPresent("EXTERNAL") ? data.GetData("EXTERNAL") : data.GetData(DataFormats.FileDrop));
            if (files == null)
            {
                return false;
            }

            if (IsLoading)
            {
                // Answering No keeps the current load running and drops nothing.
                if (!ServiceLocator.Dialog.ShowYesNoMessage(this, "Loading in progress", "Do you want to stop the current load process?"))
                {
                    return true;
                }
                _model.StopLoading();
            }

            // Steps run in a fixed order: stop any load, then offer to save, then view. Cancelling
            // the save prompt leaves the current structure as it is.
            if (_model.CanSave())
            {
                bool? result = ServiceLocator.Dialog.ShowYesNoCancelMessage(this, "Changes not saved", "The assembly structure has been modified.\nDo you want to save the changes?");
                if (result == null)
                {
                    //Cancel so return
                    return true;
                }
                if (result == true)
                {
                    OnSaveTree();
                }
            }

            if (files is IActivityModel)
            {
                string message;
                if (!_model.ViewActivity(files as IActivityModel, out message))
                {
                    ServiceLocator.Dialog.ShowErrorMessage(this, "Could not view structure", message);
                }
            }
            else if (files is IExternalViewData)
            {
                ServiceLocator.ViewPanel.ShowView((files as IExternalViewData).Name, false, new object[] { (files as IExternalViewData).Data });
            }
            else if (files is string[])
            {
                // Unlike ProcessArgs, a multi-file drop gets an explanation instead of being
                // ignored.
                if ((files as string[]).Length == 1)
                {
                    string message;
                    if (!_model.ViewFile((files as string[])[0], out message))
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Could not view structure", message);
                    }
                }
                else
                {
                    ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "Only one file can be viewed at a time.");
                }
            }
            else
            {
                ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an invalid type.");
            }

            return true;
        }
        #region Commands

        private void ShowFindDialog()
        {
            if (_model.HasStructure())
            {
                // Built from the model's FindModel at its first use and kept after that.
                if (_findViewModel == null)
                {
                    _findViewModel = new FindDialogViewModel(_model.FindModel);
                }
                ServiceLocator.Dialog.ShowView(this, _findViewModel);
            }
        }

        private void ShowExportDialog(TALLANEXTreeNode node = null, int[] ids = null)
        {
            // Unsaved changes are saved without asking, before the export options are built.
            if (_model.CanSave())
            {
                OnSaveTree();
            }

            ExportModel m;
            try
            {
                // A failure while building the export options is shown as an error and ends the
                // export before any dialog opens.
                m = new ExportModel(_model.HasStructure() && _model.HasHighligtedNodes(node), 
                                    _model.HasStructure() && _model.HasViewedNodes(node),
                                    _model.HasGeometry(), 
                                    _model.HasStructure(),
		                            _model.OriginalAssemblyPath, 
                                    _model.AssemblyName, node, ids != null, _model.FamilyName, _model.ExcludeWriteFamily);
            }
            catch (Exception e)
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "Product Structure Export", e.Message);
                return;
            }
            
            // Only an OK from the options dialog goes on to writing data.
            bool? result = ServiceLocator.Dialog.ShowDialog(this, new ExportViewModel(m));
            if (result == true)
            {
                // The export data goes to a unique name in the temp folder based on export.xml.
                string fileName = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, "export.xml"));
                PSOObject exportedPSOObject = _model.GetExportedPSOObject(m.NodesToExport, m.IsGlobalSpace, node, ids);
                // The export worker writes the prepared object to that file inside a progress
                // dialog.
                bool? finished = ServiceLocator.Dialog.ShowProgressDialog(this, "Creating Export Data for: " + _model.AssemblyName, _model.GetExportWorker(exportedPSOObject, fileName));
                // ExportFile runs only when the progress dialog returns true; a cancelled or
                // failed write skips it.
                if (finished == true)
                {
                    _model.ExportFile(fileName, m.ContentType, m.SelectedCADverter, m.ExportConfig, m.FileName, m.IsBatchMode);
                }
            }
        }

        private void LaunchXR(TALLANEXTreeNode node = null, int[] ids = null)
        {
            string binLuncherPath = Environment.GetEnvironmentVariable("TSBinLauncherPath");

            // When the launcher folder has no binlauncher.xml, the folder is created and the copy
            // from BinPath is put there. Errors from this step are not caught in this method.
            if (!String.IsNullOrEmpty(binLuncherPath))
            {
                binLuncherPath = Environment.ExpandEnvironmentVariables(binLuncherPath);
                string binLuncherFile = binLuncherPath + "\\binlauncher.xml";

                if (!File.Exists(binLuncherFile))
                {
                    System.IO.Directory.CreateDirectory(binLuncherPath);
                    File.Copy(Paths.BinPath + "\\binlauncher.xml", binLuncherFile);
                }
            }

            string binFile = "";
            // The bin name comes from the assembly name, or else from the loading activity's file
            // name. For example, an empty AssemblyName with activity file C:\x\pump.asm gives
            // "pump.bin".
            if (String.IsNullOrEmpty(_model.AssemblyName))
            {
                binFile = Path.GetFileNameWithoutExtension(_model.LoadingActivity.FileName) + ".bin";
            }
            else
            {
                binFile = _model.AssemblyName + ".bin";
            }

            string XRLaunch = ServiceLocator.SolreliaProps.GetProperty("Solrelia.XRLaunch");
            string XRCmd = "";

            // An XRLaunch value not listed here leaves XRCmd empty. The path then names the
            // BinPath folder, File.Exists returns false for it, and the "File does not exist"
            // error is shown.
            switch (XRLaunch)
            {
                case "VIVE":
                    XRCmd = "Run_SolreliaVR.cmd";
                    break;
                case "MSIR":
                    XRCmd = "Run_SolreliaVRMSIR.cmd";
                    break;
                case "Oculus":
                    XRCmd = "Run_SolreliaVROR.cmd";
                    break;
                case "Solrelia Review Experience":
                    XRCmd = "Run_SolreliaRE.cmd";
                    break;
            }

            string fullXRCmd = Paths.BinPath + "\\" + XRCmd;

            if (!File.Exists(fullXRCmd)) 
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "XR Launch Failed", "File does not exist:\n " + fullXRCmd + "\n\n");
                return;
            }

            try
            {
                Process process = new Process();
                process.StartInfo.FileName = fullXRCmd;
                // The bin name is quoted so a name containing spaces reaches the script as one
                // argument.
                process.StartInfo.Arguments = "\"" + binFile + "\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                ServiceLocator.Log.Debug("Running XR process: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                process.Start();
                // The exit code is read after a fixed two-second wait. If the script is still
                // running then, ExitCode throws; the catch below only logs this, and the user sees
                // no message.
                Thread.Sleep(2000);
                int exitCode = process.ExitCode;
                if (exitCode != 0)
                {
                    ServiceLocator.Log.Debug("XR process failed with error code: " +  exitCode);
                    // Exit code 1 gets the missing-file message; any other non-zero code gets the
                    // generic error.
                    if (exitCode == 1)
                    {
                        ServiceLocator.Dialog.ShowMessage(this, "Unable to Load model in XR", 
                                                        "File does not exist. The translation may not have completed., please try again." +
                                                        "If the problem persists, please contact Contoso Support.");
                    } 
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Unable to Load model in XR", 
                                                        "Unknown error. Please contact Contoso Support");
                    }
                }
                else
                {
                    ServiceLocator.Log.Debug("XR process completed: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                }
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Debug("XR process failed: " + e.Message);
            }
        }

        private void ShowProperties(TALLANEXTreeNode node)
        {
            // The 12-value transform is copied before the dialog opens, so an edit can be detected
            // afterwards; node.Transform must hold at least 12 values.
            double[] transform = new double[12];
            System.Array.Copy(node.Transform, transform, 12);
            bool? result = ServiceLocator.Dialog.ShowDialog(this, new NodePropertiesViewModel(node, _model.GetInstanceNameHelper()));
            if(result == true)
            {
                // The viewer is updated only when the dialog returns OK and some transform value
                // changed; a cancel leaves the viewer as it was.
                if (!transform.SequenceEqual(node.Transform))
                {
                    _model.UpdateViewerTransform(node);
                }
            }
        }

        private void ShowViewerSettings()
        {
            // Each call builds new settings view and model objects around the model's viewer and
            // the shared property service.
            ServiceLocator.Dialog.ShowDialog(this, new UnifiedGUI.CADviewer.ViewModel.ViewerSettingsViewModel(ServiceLocator.Dialog, new UnifiedGUI.CADviewer.Model.ViewerSettingsModel(_model.CADviewer, ServiceLocator.Property)));
        }

        private void BrowseExternalFile(object param)
        {
            string filePath = "";
            // The file is added only when the dialog returns OK; the result of AddExternalFile is
            // not reported here.
            bool? result = ServiceLocator.Dialog.ShowOpenFileDialog(this, "Select External File", ref filePath, null);
            if(result == true)
            {
                _model.AddExternalFile(param as TALLANEXTreeNode, filePath);
            }
        }
        private void OpenExternalFile(object param)
        {
            // Any parameter that is not an ExternalFileTreeNode is ignored.
            ExternalFileTreeNode eFile = param as ExternalFileTreeNode;
            if (eFile != null)
            {
                try
                {
                    // Failures to start the "open" process are caught and shown with the node's
                    // display name.
                    ServiceLocator.Process.StartProcess(eFile.FileName, "open");
                }
                catch (Exception e)
                {
                    ServiceLocator.Dialog.ShowErrorMessage(this, "File operation failed", "A problem occurred trying to open file:\n " + eFile.DisplayName + "\n\nError: " + e.Message);
                }
            }
        }

        private void OnSaveTree()
        {
            // The progress dialog's result is discarded, so callers carry on whether or not the
            // save finished.
            ServiceLocator.Dialog.ShowProgressDialog(this, "Saving Assembly: " + _model.AssemblyName, _model.GetSaveWorker());
        }

        #endregion
    }
}
