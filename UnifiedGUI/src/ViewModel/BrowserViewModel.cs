/*
 * Builds the page for an embedded remote renderer window. The URL is rejected if it contains
 * "script", then HTML-encoded and set as the src of a full-size iframe in a fixed page with an
 * IE=10 compatibility tag. OnNavigationError closes the window through CloseAction and offers to
 * open the raw URL in the system browser.
 */
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using System;
using System.Net;

namespace UnifiedGUI.ViewModel
{
    class BrowserViewModel : PropertyNotifyBase
    {
        private const string HTML_PART1 = "<html style=\"margin:0;padding:0;height:100%;width:100%\"><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=10\"/></head><body style=\"height:100%;margin:0;padding:0;overflow:hidden\"><div style=\"width:100%;height:100%;margin:0;padding:0\"><iframe style=\"width:100%;height:100%;margin:0;padding:0\" src=\"";
        private const string HTML_PART2 = "\"></iframe></div></body></html>";

        private readonly string _browserUrl;
        private readonly string _browserHtml;
        private readonly string _title;
        private bool? _dialogResult;
        
        private bool _isLoading = true;

        public BrowserViewModel(string name, string browserURL)
        {
            // Case-insensitive match anywhere in the string, so "JavaScript:" and a path such as
            // "/description" are both rejected.
            if(browserURL.IndexOf("script", StringComparison.OrdinalIgnoreCase) >= 0)
                throw new ArgumentException("The remote render URL is not valid");
         
            _title = "Remote Renderer: " + name;
            _browserUrl = browserURL;
            // Encoding keeps a quote in the URL from ending the src attribute early.
            _browserHtml = HTML_PART1 + WebUtility.HtmlEncode(browserURL) + HTML_PART2;
        }

        public Action CloseAction { get; set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; OnPropertyChanged("DialogResult"); }
        }

        public bool IsLoading
        {
            get { return _isLoading;  }
            // HasLoaded is derived from this flag, so both notifications are raised.
            set { _isLoading = value;   OnPropertyChanged("IsLoading");  OnPropertyChanged("HasLoaded"); }
        }

        public bool HasLoaded { get { return ! _isLoading; } }
        public string BrowserTitle { get { return _title; } }
        public string BrowserHtml { get { return _browserHtml; } }


        public void OnNavigationError()
        {
            // CloseAction must be assigned before this runs, or the call throws
            // NullReferenceException.
            CloseAction();
            if (ServiceLocator.Dialog.ShowYesNoMessage(this, "Remote Server Renderer", "An error was detected while starting the remote server.\n\nDo you want to try using your system browser?"))
                ServiceLocator.Process.StartProcess(_browserUrl, string.Empty);
        }
    }
}
