using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel.Shared;

namespace UnifiedGUI.ViewModel
{
    /// <summary>
    /// Provides a view model for the Ribbon toolbar (menu).
    /// </summary>
    internal class RibbonViewModel : PropertyNotifyBase
    {
        public event EventHandler RequestExit;
        private readonly FileBrowser.Model.IExternalAppModel _extAppModel;
        private FileBrowser.Model.ExtAppItem _extAppItem;
        private readonly bool _hasConfigurationManager;

        /// <summary>
        /// Create a new Ribbon view model.
        /// </summary>
        /// <param name="extAppModel">The model containing the external applications.</param>
        /// <param name="hasTALLANEX">Whether the product structure plugin is available.</param>
        /// <param name="hasViewer">Whether the viewer plugin is available.</param>
        /// <param name="hasVEDrive">Whether the VE Drive plugin is available.</param>
        /// <param name="hasPDMExchange">Whether the P-DM Exchange plugin is available.</param>
        /// <param name="hasTDP">Whether the TDP plugin is available.</param>
        /// <param name="hasConfigManager">Whether the Configuration Manager plugin is available.</param>
        public RibbonViewModel(FileBrowser.Model.IExternalAppModel extAppModel, bool hasTALLANEX, bool hasViewer, bool hasVEDrive, bool hasPDMExchange, bool hasTDP, bool hasConfigManager)
        {
            _extAppModel = extAppModel;
            _hasProductStructure = hasTALLANEX;
            _hasViewer = hasViewer;
            _hasVEDrive = hasVEDrive;
            _hasPDMExchange = hasPDMExchange;
            _hasTDP = hasTDP;
            _hasConfigurationManager = hasConfigManager;

            // Keeps the Is*Visible toggle properties in step with the shared panel list. Removed
            // and added names are gathered together, so both a hidden panel and a shown one raise
            // a notification. An event that carries neither list, such as a Reset, raises nothing
            // here.
            SharedData.VisiblePanels.CollectionChanged += (sender, e) =>
            {
                // Capacity is the sum of both lists. For example, a Replace of "Viewer" by "Event
                // Viewer" gives 1 + 1 = 2.
                var panels = new System.Collections.Generic.List<string>((e.NewItems != null ? e.NewItems.Count : 0) + (e.OldItems != null ? e.OldItems.Count : 0));
                if (e.OldItems != null)
                {
                    foreach (var o in e.OldItems)
                    {
                        panels.Add((string)o);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (var o in e.NewItems)
                    {
                        // A name that is both removed and added, as in a Move or a Replace with
                        // the same name, is notified only once.
                        if (!panels.Contains((string)o))
                        {
                            panels.Add((string)o);
                        }
                    }
                }

                foreach (var panel in panels)
                {
                    // The case strings must match the values of the *Name properties below. A
                    // panel name with no matching case falls to default, and its toggle is never
                    // refreshed.
                    switch (panel)
                    {
                        case "File Browser":
                            OnPropertyChanged("IsFileBrowserVisible");
                            break;
                        case "VE Drive":
                            OnPropertyChanged("IsVEDriveVisible");
                            break;
                        case "PDM-Exchange":
                            OnPropertyChanged("IsPDMExchangeVisible");
                            break;
                        case "Technical Data Package":
                            OnPropertyChanged("IsTDPVisible");
                            break;
                        case "Translator Activity":
                            OnPropertyChanged("IsCADverterActivityVisible");
                            break;
                        case "Translator Batch":
                            OnPropertyChanged("IsBatchActivityVisible");
                            break;
                        case "Configuration Manager":
                            OnPropertyChanged("IsConfigurationManagerVisible");
                            break;
                        case "Translator Logs":
                            OnPropertyChanged("IsCADverterLogsVisible");
                            break;
                        case "Product Structure":
                            OnPropertyChanged("IsProductStructureVisible");
                            break;
                        case "Viewer":
                            OnPropertyChanged("IsViewerVisible");
                            break;
                        case "Event Viewer":
                            OnPropertyChanged("IsEventsVisible");
                            break;
                        default:
                            break;
                    }
                }
            };

            // Without a model, ExternalApps stays null, HasExternalApps is false and no earlier
            // selection is restored.
            if (_extAppModel != null)
            {
                _extAppModel.ExternalApps.CollectionChanged += (a, b) => OnPropertyChanged("ExternalApps");
                // Restores the selection saved by the ExternalApp setter, which stores the
                // application's name or an empty name.
                _extAppItem = _extAppModel.GetAppFromName(Services.ServiceLocator.Property.Get<string>("Ribbon.ExternalApp"));
            }
        }

        /// <summary>
        /// Invoke the <see cref="RequestExit"/> event.
        /// </summary>
        private void OnRequestExit()
        {
            // With no subscriber, the exit command does nothing.
            if (RequestExit != null)
            {
                RequestExit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Show the Options dialog.
        /// </summary>
        /// <param name="o">The parameter of the command.</param>
        private void ShowOptions(object o)
        {
            var viewModel = new OptionsViewModel();
            ServiceLocator.Dialog.ShowDialog(this, viewModel);
        }

        /// <summary>
        /// Show the Info dialog.
        /// </summary>
        /// <param name="o">The parameter of the command.</param>
        private void ShowInfo(object o)
        {
            var viewModel = new InfoViewModel();
            ServiceLocator.Dialog.ShowDialog(this, viewModel);
        }

        /// <summary>
        /// Show the About dialog.
        /// </summary>
        /// <param name="o">The parameter of the command.</param>
        private void ShowAbout(object o)
        {
            var viewModel = new AboutViewModel();
            ServiceLocator.Dialog.ShowDialog(this, viewModel);
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for opening the Options dialog.
        /// </summary>
        public ICommand OptionsCommand
        {
            // Commands are created on first get and then cached, so every binding receives the
            // same instance.
            get { return _optionsCommand ?? (_optionsCommand = new RelayCommand(ShowOptions)); }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for opening the Info dialog.
        /// </summary>
        public ICommand InfoCommand
        {
            get { return _infoCommand ?? (_infoCommand = new RelayCommand(ShowInfo)); }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for opening the About dialog.
        /// </summary>
        public ICommand AboutCommand
        {
            get { return _aboutCommand ?? (_aboutCommand = new RelayCommand(ShowAbout)); }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for showing the help.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                return _helpCommand ?? (_helpCommand = new RelayCommand(param =>
                {
                    ServiceLocator.Dialog.ShowHelp(null);
                }));
            }
        }

        private RelayCommand _exitCommand;
        private RelayCommand _optionsCommand;
        private RelayCommand _infoCommand;
        private RelayCommand _aboutCommand;
        private RelayCommand _extAppManageCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _layoutOptionsCommand;
        private RelayCommand _toggleCommand;

        /// <summary>
        /// <see cref="RelayCommand"/> for exiting the program.
        /// </summary>
        public ICommand ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new RelayCommand((param) => OnRequestExit())); }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for editing the layouts.
        /// </summary>
        public ICommand LayoutOptionsCommand
        {
            get { return _layoutOptionsCommand ?? (_layoutOptionsCommand = new RelayCommand(ShowLayoutOptionsManager)); }
        }

        //tabs

        /// <summary>
        /// Name of the File Browser tab.
        /// </summary>
        public string FileBrowserName
        {
            // These names are the keys held in SharedData.VisiblePanels and sent to
            // ShowPanelCommand. They must stay identical to the switch cases in the constructor.
            get { return "File Browser"; }
        }
        /// <summary>
        /// The name of the VE Drive as shown in the menus.
        /// </summary>
        public string VEDriveName
        {
            get { return "VE Drive"; }
        }
        /// <summary>
        /// The name of the P-DM Exchange as shown in the menus.
        /// </summary>
        public string PDMExchangeName
        {
            get { return "PDM-Exchange"; }
        }
        /// <summary>
        /// The name of the TDP as shown in the menus.
        /// </summary>
        public string TDPName
        {
            get { return "Technical Data Package"; }
        }
        /// <summary>
        /// The name of the CADverter Activity tab.
        /// </summary>
        public string CADverterActivityName
        {
            get { return "Translator Activity"; }
        }
        /// <summary>
        /// The name of the CADverter Batch tab.
        /// </summary>
        public string BatchActivityName
        {
            get { return "Translator Batch"; }
        }
        /// <summary>
        /// The name of the Configuration Manager
        /// </summary>
        public string ConfigurationManagerName
        {
            get { return "Configuration Manager"; }
        }
        /// <summary>
        /// The name of the CADverter Logs tab.
        /// </summary>
        public string CADverterLogsName
        {
            get { return "Translator Logs"; }
        }
        /// <summary>
        /// The name of the ProductStructureBrowser tab.
        /// </summary>
        public string TALLANEXTreeName
        {
            get { return "Product Structure"; }
        }
        /// <summary>
        /// The name of the Viewer tab.
        /// </summary>
        public string CADviewerName
        {
            get { return "Viewer"; }
        }
        /// <summary>
        /// The name of the Events tab.
        /// </summary>
        public string EventsName
        {
            get { return "Event Viewer"; }
        }

        //External Applications
        /// <summary>
        /// An observable collection of external application.
        /// </summary>
        public ObservableCollection<FileBrowser.Model.ExtAppItem> ExternalApps
        {
            // Null when the view model was built without an external application model.
            get { return _extAppModel != null ? _extAppModel.ExternalApps : null; }
        }

        /// <summary>
        /// The currently selected external application.
        /// </summary>
        public FileBrowser.Model.ExtAppItem ExternalApp
        {
            get { return _extAppItem; }
            set
            {
                // Rebinding the same item neither rewrites the stored property nor raises a
                // change.
                if (_extAppItem != value)
                {
                    _extAppItem = value;
                    // The selection is saved by name. Clearing it saves an empty name instead of
                    // null.
                    ServiceLocator.Property.Set<string>("Ribbon.ExternalApp", (_extAppItem != null) ? _extAppItem.Name : "");
                    OnPropertyChanged("ExternalApp");
                }
            }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for opening the External Application manager.
        /// </summary>
        public ICommand ManageCommand
        {
            get { return _extAppManageCommand ?? (_extAppManageCommand = new RelayCommand(ShowAppManager)); }
        }

        /// <summary>
        /// <see cref="RelayCommand"/> for showing/hiding panels.
        /// </summary>
        public ICommand ToggleCommand
        {
            // A hidden panel may always be shown. A visible one may be hidden only while another
            // panel is also visible, so the last visible panel cannot be toggled off. For example,
            // with {"Viewer"} the Viewer toggle is disabled, and with {"Viewer", "Event Viewer"}
            // it is enabled. A parameter that is not a string becomes null, is never contained,
            // and so is always enabled.
            get { return _toggleCommand ?? (_toggleCommand = new RelayCommand(p => { }, p => !SharedData.VisiblePanels.Contains(p as string) || SharedData.VisiblePanels.Count > 1)); }
        }

        /// <summary>
        /// Whether an external application model exists.
        /// </summary>
        public bool HasExternalApps
        {
            get { return _extAppModel != null; }
        }

        /// <summary>
        /// Whether the VE Drive plugin is available.
        /// </summary>
        public bool HasVEDrive
        {
            get { return _hasVEDrive; }
        }

        /// <summary>
        /// Whether the P-DM Exchange plugin is available.
        /// </summary>
        public bool HasPDMExchange
        {
            get { return _hasPDMExchange; }
        }

        /// <summary>
        /// Whether the TDP plugin is available.
        /// </summary>
        public bool HasTDP
        {
            get { return _hasTDP; }
        }
        
        /// <summary>
        /// Whether the Product Structure plugin is available.
        /// </summary>
        private readonly bool _hasProductStructure;
        /// <summary>
        /// Whether the Product Structure plugin is available.
        /// </summary>
        public bool HasProductStructure
        {
            get { return _hasProductStructure; }
        }
        /// <summary>
        /// Whether the CADviewer plugin is available.
        /// </summary>
        private readonly bool _hasViewer;
        /// <summary>
        /// Whether the CADviewer plugin is available.
        /// </summary>
        public bool HasViewer
        {
            get { return _hasViewer; }
        }
        /// <summary>
        /// Whether the VE Drive plugin is available.
        /// </summary>
        private readonly bool _hasVEDrive;
        /// <summary>
        /// Whether the P-DM Exchange plugin is available.
        /// </summary>
        private readonly bool _hasPDMExchange;
        /// <summary>
        /// Whether the TDP plugin is available.
        /// </summary>
        private readonly bool _hasTDP;
        /// <summary>
        /// Whether the Configuration Manager plugin is available.
        /// </summary>
        public bool HasConfigurationManager
        {
            get { return _hasConfigurationManager; }
        }

        /// <summary>
        /// Whether the File Browser tab is visible.
        /// </summary>
        public bool IsFileBrowserVisible
        {
            // The getter reads the shared list. The setter keeps no local state and only sends
            // (name, visible) to ShowPanelCommand. Bindings see the new value only through the
            // CollectionChanged handler, once the shared list actually changes.
            get { return SharedData.VisiblePanels.Contains(FileBrowserName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(FileBrowserName, value)); }
        }
        /// <summary>
        /// Whether the VE Drive tab is visible.
        /// </summary>
        public bool IsVEDriveVisible
        {
            get { return SharedData.VisiblePanels.Contains(VEDriveName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(VEDriveName, value)); }
        }
        /// <summary>
        /// Whether the P-DM Exchange tab is visible.
        /// </summary>
        public bool IsPDMExchangeVisible
        {
            get { return SharedData.VisiblePanels.Contains(PDMExchangeName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(PDMExchangeName, value)); }
        }
        /// <summary>
        /// Whether the TDP tab is visible.
        /// </summary>
        public bool IsTDPVisible
        {
            get { return SharedData.VisiblePanels.Contains(TDPName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(TDPName, value)); }
        }
        /// <summary>
        /// Whether the CADverter Activity tab is visible.
        /// </summary>
        public bool IsCADverterActivityVisible
        {
            get { return SharedData.VisiblePanels.Contains(CADverterActivityName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(CADverterActivityName, value)); }
        }
        /// <summary>
        /// Whether the CADverter Batch tab is visible.
        /// </summary>
        public bool IsBatchActivityVisible
        {
            get { return SharedData.VisiblePanels.Contains(BatchActivityName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(BatchActivityName, value)); }
        }
        /// <summary>
        /// Whether the Configuration Manager tab is visible.
        /// </summary>
        public bool IsConfigurationManagerVisible
        {
            get { return SharedData.VisiblePanels.Contains(ConfigurationManagerName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(ConfigurationManagerName, value)); }
        }
        /// <summary>
        /// Whether the CADverter Logs tab is visible.
        /// </summary>
        public bool IsCADverterLogsVisible
        {
            get { return SharedData.VisiblePanels.Contains(CADverterLogsName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(CADverterLogsName, value)); }
        }
        /// <summary>
        /// Whether the ProductStructureBrowser tab is visible.
        /// </summary>
        public bool IsProductStructureVisible
        {
            get { return SharedData.VisiblePanels.Contains(TALLANEXTreeName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(TALLANEXTreeName, value)); }
        }
        /// <summary>
        /// Whether the Viewer tab is visible.
        /// </summary>
        public bool IsViewerVisible
        {
            get { return SharedData.VisiblePanels.Contains(CADviewerName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(CADviewerName, value)); }
        }
        /// <summary>
        /// Whether the Events tab is visible.
        /// </summary>
        public bool IsEventsVisible
        {
            get { return SharedData.VisiblePanels.Contains(EventsName); }
            set { SharedCommands.ShowPanelCommand.Execute(Tuple.Create(EventsName, value)); }
        }

        /// <summary>
        /// Check if the dragged items are valid to drop on the toggle buttons.
        /// </summary>
        /// <param name="name">Name of the tab that may be made visible.</param>
        /// <param name="e">The event args.</param>
        public void DragEnterEvent(string name, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Called when a verb (P-DM Exchange mode) button is dropped in.
        /// </summary>
        /// <param name="name">Name of the tab that may be made visible.</param>
        /// <param name="e">The event args.</param>
        public void VerbDropEvent(string name, System.Windows.DragEventArgs e)
        {
            // A file drop yields a string[] of paths. Any other payload is reported to the user
            // and nothing is executed.
            object data = e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (data is string[])
            {
                // Here DropCommand receives the tab name as Item1, while AppDropEvent sends an
                // ExtAppItem. Receivers must tell the two apart by the type of Item1.
                SharedCommands.DropCommand.Execute(Tuple.Create(name, data as string[]));
            }
            else
            {
                ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an unknown type");
            }
        }

        /// <summary>
        /// Called when a external application button is dropped in.
        /// </summary>
        /// <param name="name">Name of the tab that may be made visible.</param>
        /// <param name="e">The event args.</param>
        public void AppDropEvent(string name, System.Windows.DragEventArgs e)
        {
            object data = e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (data is string[])
            {
                // Item1 is null when no external application is selected.
                SharedCommands.DropCommand.Execute(Tuple.Create(ExternalApp, data as string[]));
            }
            else
            {
                ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an unknown type");
            }
        }

        //menu commands

        /// <summary>
        /// Show the manager for layout options.
        /// </summary>
        /// <param name="o">The parameter for the command.</param>
        private void ShowLayoutOptionsManager(object o)
        {
            var viewModel = new LayoutOptionsViewModel();
            ServiceLocator.Dialog.ShowDialog(this, viewModel);
        }

        /// <summary>
        /// Show the applications manager
        /// </summary>
        /// <param name="o">the parameter for the comand</param>
        private void ShowAppManager(object o)
        {
            var viewModel = new FileBrowser.ViewModel.ExternalAppViewModel();
            ServiceLocator.Dialog.ShowDialog(this, viewModel);

            // The checks below run once ShowDialog returns. They reconcile the selection with the
            // edited list. For example, with [A, B] and B selected, removing B clears the
            // selection and A is then chosen. An empty list leaves the selection null.
            if (ExternalApp != null && !ExternalApps.Contains(ExternalApp))
            {
                ExternalApp = null; //current ExternalApp has been removed
            }
            if (ExternalApp == null && ExternalApps.Count > 0)
            {
                ExternalApp = ExternalApps[0];
            }
        }
    }
}
