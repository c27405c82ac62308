using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.ViewModel;

namespace UnifiedGUI.PDMExchange.View
{
    /// <summary>
    /// Shows a remote rendering; a failed navigation is handed to the view model, which offers the
    /// system browser instead.
    /// </summary>
    public partial class BrowserView : Window
    {
        /// <summary>The browser control's event interface (DWebBrowserEvents2) and its NavigateError event.</summary>
        private static readonly Guid DWebBrowserEvents2 = new Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D");
        private const int DISPID_NAVIGATEERROR = 271;

        public BrowserView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var model = e.NewValue as BrowserViewModel;
                if (model != null)
                {
                    model.CloseAction = Close;
                }
            };
            Browser.LoadCompleted += (s, e) => (DataContext as BrowserViewModel).IsLoading = false;
            Loaded += (s, e) =>
            {
                // WebBrowser raises no navigation error of its own: listen on the control it hosts.
                object activeX = typeof(WebBrowser).GetProperty("AxIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Browser, null);
                ComEventsHelper.Combine(activeX, DWebBrowserEvents2, DISPID_NAVIGATEERROR,
                    new SHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler(OnNavigateError));
            };
        }

        private void OnNavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            (DataContext as BrowserViewModel).OnNavigationError();
        }
    }
}
