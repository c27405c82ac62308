using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.CADviewer.View;
using UnifiedGUI.CADviewer.ViewModel;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Model;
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
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ServiceLocator.CreatePrimaryServices("UnifiedGUI");
            ServiceLocator.CreateDefaultServices();
            Security.LicenseManager.Initialise(ServiceLocator.Log,
                () => ServiceLocator.Status.AddNotification("Licence", "The TALLANEX licence has been lost.", null));

            var dialogs = (DialogService)DialogService.Instance;
            dialogs.AddViewMapping(typeof(ProgressDialogViewModel), typeof(ProgressDialogView));
            dialogs.AddViewMapping(typeof(OptionsViewModel), typeof(OptionsView));
            dialogs.AddViewMapping(typeof(InfoViewModel), typeof(InfoView));
            dialogs.AddViewMapping(typeof(AboutViewModel), typeof(AboutView));
            dialogs.AddViewMapping(typeof(LayoutOptionsViewModel), typeof(LayoutOptionsView));
            dialogs.AddViewMapping(typeof(LayoutNameViewModel), typeof(LayoutNameView));
            dialogs.AddViewMapping(typeof(ViewerSettingsViewModel), typeof(ViewerSettingsView));

            // Created first, so no notification or background task raised while the panels start
            // is dropped.
            var statusPanel = new StatusPanelViewModel();

            // The viewer plug-in, or null when none is found.
            ICADviewerController viewer = CADviewerController.CreateCADviewerController();
            bool hasViewer = viewer != null;

            var panels = new List<KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition>>
            {
                Panel(new EventsViewModel(), SplitTabLayout.CornerPosition.SE)
            };
            if (hasViewer)
            {
                panels.Add(Panel(new CADviewerViewModel(new CADviewerModel(viewer)), SplitTabLayout.CornerPosition.NE));
            }

            var window = new MainWindow();
            window.Workspace.DataContext = new SplitTabViewModel(panels.ToArray());
            var ribbon = new RibbonViewModel(ExternalAppModel.Instance, false, hasViewer, false, false, false, false);
            ribbon.RequestExit += (s, a) => window.Close();
            window.Ribbon.DataContext = ribbon;
            // Created at start in any case: it sends the stored viewer toggles to the viewer.
            window.Ribbon.CADviewerRibbonTab.DataContext = new CADviewerRibbonTabViewModel(viewer);
            window.SidePanel.DataContext = new SidePanelViewModel();
            window.StatusPanel.DataContext = statusPanel;
            window.Closing += MainWindowClosing;

            MainWindow = window;
            window.Show();
        }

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
            if (!ShutdownService.Instance.RequestShutdown())
            {
                e.Cancel = true;
                return;
            }
            ShutdownService.Instance.Shutdown();
            Security.LicenseManager.Close();
            ServiceLocator.Property.Save();
        }
    }
}
