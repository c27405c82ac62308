/*
 * Starts the program. It creates the shared services and the licence manager, registers the view
 * each dialog view model is shown in, builds the module panels with their corners, and assembles
 * the main window. The viewer, config-manager and web-service panels are added only when their
 * requirement holds: a viewer plug-in exists, any translator exists, or the client and its panel
 * construct without throwing. The same flags are passed to the ribbon. One activities store,
 * translator set and favourites manager is shared by several panels, the CADverter tile and the
 * publish panel. On closing, the window can still be kept open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.CADverter.ViewModel;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.CADviewer.View;
using UnifiedGUI.CADviewer.ViewModel;
using UnifiedGUI.Data;
using UnifiedGUI.DordeRio.Model;
using UnifiedGUI.DordeRio.ViewModel;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.FileBrowser.View;
using UnifiedGUI.FileBrowser.ViewModel;
using UnifiedGUI.Model;
using UnifiedGUI.PDMExchange.Model;
using UnifiedGUI.PDMExchange.View;
using UnifiedGUI.PDMExchange.ViewModel;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.TALLANEX.View;
using UnifiedGUI.TALLANEX.ViewModel;
using UnifiedGUI.TDP.Model;
using UnifiedGUI.TDP.ViewModel;
using UnifiedGUI.VEDrive.Model;
using UnifiedGUI.VEDrive.ViewModel;
using UnifiedGUI.Services;
using UnifiedGUI.View;
using UnifiedGUI.ViewModel;

namespace UnifiedGUI
{
    /// <summary>
    /// The program's start: the services, the licence, the dialogs, the panels of the modules
    /// and the main window; on closing, the shutdown, the licence release and the saved settings.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The property naming the folder of the Technical Data Packages (default: Documents).</summary>
        private const string TDP_FOLDER = "TDP.Folder";

        /// <summary>
        /// Runs once, before any window exists, so everything below is built in order and the
        /// window is shown only at the end.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The primary services come first and the default services second. The licence manager
            // is initialised after both, because it is given ServiceLocator.Log.
            ServiceLocator.CreatePrimaryServices("UnifiedGUI");
            ServiceLocator.CreateDefaultServices();
            // The callback runs only if the licence is lost later. It then posts a status
            // notification, with no way to reopen it.
            Security.LicenseManager.Initialise(ServiceLocator.Log,
                () => ServiceLocator.Status.AddNotification("Licence", "The TALLANEX licence has been lost.", null));

            // The cast reaches AddViewMapping. Each mapping pairs a view model type with the view
            // the dialog service opens for it, so all of them are registered before the window can
            // raise a dialog.
            var dialogs = (DialogService)DialogService.Instance;
            dialogs.AddViewMapping(typeof(ProgressDialogViewModel), typeof(ProgressDialogView));
            dialogs.AddViewMapping(typeof(OptionsViewModel), typeof(OptionsView));
            dialogs.AddViewMapping(typeof(InfoViewModel), typeof(InfoView));
            dialogs.AddViewMapping(typeof(AboutViewModel), typeof(AboutView));
            dialogs.AddViewMapping(typeof(LayoutOptionsViewModel), typeof(LayoutOptionsView));
            dialogs.AddViewMapping(typeof(LayoutNameViewModel), typeof(LayoutNameView));
            dialogs.AddViewMapping(typeof(ViewerSettingsViewModel), typeof(ViewerSettingsView));

            // CADverter dialogs
            dialogs.AddViewMapping(typeof(ConfirmTranslationViewModel), typeof(CADverter.View.ConfirmTranslationView));
            dialogs.AddViewMapping(typeof(CADverterOptionsViewModel), typeof(CADverter.View.CADverterOptionsView));
            dialogs.AddViewMapping(typeof(ActivityPropertiesViewModel), typeof(CADverter.View.ActivityPropertiesView));
            dialogs.AddViewMapping(typeof(AuditTrailViewModel), typeof(CADverter.View.AuditTrailView));
            dialogs.AddViewMapping(typeof(ConfigWizardViewModel), typeof(CADverter.View.ConfigWizardView));
            dialogs.AddViewMapping(typeof(OptionMenuViewModel), typeof(CADverter.View.OptionMenuView));
            dialogs.AddViewMapping(typeof(SearchPathsViewModel), typeof(CADverter.View.SearchPathsView));
            dialogs.AddViewMapping(typeof(MaskLayersViewModel), typeof(CADverter.View.MaskLayersView));
            dialogs.AddViewMapping(typeof(ConfigFileListViewModel), typeof(CADverter.View.ConfigFileListView));
            dialogs.AddViewMapping(typeof(ConfigTemplateListViewModel), typeof(CADverter.View.ConfigTemplateListView));
            dialogs.AddViewMapping(typeof(ConfigXMLSelectionViewModel), typeof(CADverter.View.ConfigXMLSelectionView));
            dialogs.AddViewMapping(typeof(CatiaFileViewModel), typeof(CADverter.View.CatiaFileView));

            // File Browser dialogs
            dialogs.AddViewMapping(typeof(FilePropertiesViewModel), typeof(FilePropertiesView));
            dialogs.AddViewMapping(typeof(DrivePropertiesViewModel), typeof(DrivePropertiesView));
            dialogs.AddViewMapping(typeof(ExternalAppViewModel), typeof(ExternalAppView));

            // Product Structure dialogs
            dialogs.AddViewMapping(typeof(FindDialogViewModel), typeof(FindDialogView));
            dialogs.AddViewMapping(typeof(ExportViewModel), typeof(ExportView));
            dialogs.AddViewMapping(typeof(NodePropertiesViewModel), typeof(NodePropertiesView));
            dialogs.AddViewMapping(typeof(AttributeArrayViewModel), typeof(AttributeArrayView));

            // VE Drive dialogs
            dialogs.AddViewMapping(typeof(AdvancedQueryViewModel), typeof(UnifiedGUI.VEDrive.View.AdvancedQueryView));
            dialogs.AddViewMapping(typeof(UnifiedGUI.VEDriveCommon.ViewModel.QueryTableViewModel), typeof(UnifiedGUI.VEDriveCommon.View.QueryTableView));

            // PDM-Exchange dialogs
            dialogs.AddViewMapping(typeof(CreateProjectViewModel), typeof(CreateProjectView));
            dialogs.AddViewMapping(typeof(UploadAssemblyViewModel), typeof(UploadAssemblyView));
            dialogs.AddViewMapping(typeof(BrowserViewModel), typeof(BrowserView));

            // Created first, so no notification or background task raised while the panels start
            // is dropped.
            var statusPanel = new StatusPanelViewModel();

            // The translation activities, kept across runs.
            CADverterActivities.CreateInstance(
                new TextFileItemStore(Path.Combine(Paths.AppDataPath, "Activities.txt")),
                new TextFileItemStore(Path.Combine(Paths.AppDataPath, "BatchActivities.txt")));
            // CADverterActivities.Instance is usable only after CreateInstance above. The same
            // object is shared by the TALLANEX tree, activity, batch, log and web-service panels,
            // the tile and the publish panel.
            IActivities activities = CADverterActivities.Instance;
            ITranslators translators = ServiceLocator.Translators;
            var favourites = new FavouriteGroupsManager(translators);
            // With no translators, the config manager panel is left out and the ribbon receives
            // false for it.
            bool hasConfigManager = translators.HasTranslators;

            // The viewer plug-in, or null when none is found.
            ICADviewerController viewer = CADviewerController.CreateCADviewerController();
            // A null controller is still passed on, to the TALLANEX tree model and the viewer
            // ribbon tab.
            bool hasViewer = viewer != null;

            // Kept in a variable, because the CADverter tile later adds its translator menus to
            // this browser.
            var fileBrowser = new FileBrowserViewModel(translators.GetFilters());
            // Each entry pairs a panel with a corner of the split layout, and several panels can
            // share one. For example, NW holds the file browser, the TALLANEX tree and the TDP
            // panel, and SE holds the logs and the events.
            var panels = new List<KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition>>
            {
                Panel(fileBrowser, SplitTabLayout.CornerPosition.NW),
                Panel(new TALLANEXTreeViewModel(new TALLANEXTreeModel(activities, translators, viewer)), SplitTabLayout.CornerPosition.NW),
                Panel(new TDPViewModel(new TDPModel(ServiceLocator.Property.Get(TDP_FOLDER, Environment.GetFolderPath(Environment.SpecialFolder.Personal)))), SplitTabLayout.CornerPosition.NW),
                Panel(new CADverterActivityViewModel(new CADverterActivityModel(activities, translators)), SplitTabLayout.CornerPosition.SW),
                Panel(new BatchActivityViewModel(new BatchActivityModel(activities, translators)), SplitTabLayout.CornerPosition.SW),
                Panel(new CADverterLogsViewModel(activities), SplitTabLayout.CornerPosition.SE),
                Panel(new EventsViewModel(), SplitTabLayout.CornerPosition.SE)
            };
            if (hasViewer)
            {
                // The viewer panel is the only one placed in NE, and only when a plug-in was
                // found.
                panels.Add(Panel(new CADviewerViewModel(new CADviewerModel(viewer)), SplitTabLayout.CornerPosition.NE));
            }
            if (hasConfigManager)
            {
                panels.Add(Panel(new ConfigManagerViewModel(new ConfigManagerModel(translators), favourites), SplitTabLayout.CornerPosition.SE));
            }

            // The web-service panels are left out when their service can't be reached.
            bool hasVEDrive = false;
            // If the client or its model or view model throws, no panel is added and the failure
            // is logged. The flag is set after the Add, so it is true only when the panel exists.
            try
            {
                var veDrive = new VEDriveClientService(UnifiedGUI.Properties.Settings.Default.UnifiedGUI_VEDriveService_SharePointASMX);
                panels.Add(Panel(new VEDriveViewModel(new VEDriveModel(activities, veDrive)), SplitTabLayout.CornerPosition.NW));
                hasVEDrive = true;
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("VE Drive is not available", ex);
            }
            bool hasPDMExchange = false;
            // Works like the VE Drive block. A PDM-Exchange failure leaves the VE Drive panel
            // untouched.
            try
            {
                var pdmExchange = new PDMExchangeClientService();
                panels.Add(Panel(new PDMExchangeViewModel(new PDMExchangeModel(activities, pdmExchange)), SplitTabLayout.CornerPosition.NW));
                hasPDMExchange = true;
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("PDM-Exchange is not available", ex);
            }

            var window = new MainWindow();
            // The panels go to the split view in the order of the list.
            window.Workspace.DataContext = new SplitTabViewModel(panels.ToArray());
            // The flags tell the ribbon which modules are present. The two true values are passed
            // whether or not anything was found.
            var ribbon = new RibbonViewModel(ExternalAppModel.Instance, true, hasViewer, hasVEDrive, hasPDMExchange, true, hasConfigManager);
            // Exit from the ribbon closes the window the normal way, so it also goes through
            // MainWindowClosing and can be refused.
            ribbon.RequestExit += (s, a) => window.Close();
            window.Ribbon.DataContext = ribbon;
            // Created at start in any case: it sends the stored viewer toggles to the viewer.
            window.Ribbon.CADviewerRibbonTab.DataContext = new CADviewerRibbonTabViewModel(viewer);
            window.SidePanel.DataContext = new SidePanelViewModel();
            // The tile shares the favourites manager with the config manager panel.
            var cadverterTile = new CADverterTileViewModel(activities, translators, favourites);
            // The direct translators as menus of the File Browser's files.
            cadverterTile.ConfigureMenuItems(fileBrowser);
            window.SidePanel.CADverterTile.Content = cadverterTile;
            IWebService publish = WebService.Instance;
            // With no web service, the publish panel keeps no content.
            if (publish != null)
            {
                var login = new LoginViewModel(ServiceLocator.Dialog, ServiceLocator.Process, ServiceLocator.Property, publish);
                // The favourite processes are kept through the property service, which is saved on
                // closing.
                window.SidePanel.PublishPanel.Content = new DordeRioViewModel(publish, activities, new FavouriteProcessesManager(ServiceLocator.Property), login);
            }
            // This is the status panel created before the module panels.
            window.StatusPanel.DataContext = statusPanel;
            // Attached before Show, so every close, including one from the ribbon, passes the
            // shutdown check.
            window.Closing += MainWindowClosing;

            // Application.MainWindow is set before Show, so it names this window from its first
            // display.
            MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Pairs a panel with its corner, which keeps the list above short.
        /// </summary>
        private static KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition> Panel(ISplitPanel panel, SplitTabLayout.CornerPosition position)
        {
            return new KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition>(panel, position);
        }

        /// <summary>
        /// Any part may refuse the shutdown; otherwise the parts are told, the licence is released
        /// and the user's settings are saved.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            // If any part refuses, the close is cancelled and nothing is shut down, released or
            // saved.
            if (!ShutdownService.Instance.RequestShutdown())
            {
                e.Cancel = true;
                return;
            }
            // The parts are told first, then the licence is released, and the settings are saved
            // last, so values written during shutdown are kept.
            ShutdownService.Instance.Shutdown();
            Security.LicenseManager.Close();
            ServiceLocator.Property.Save();
        }
    }
}
