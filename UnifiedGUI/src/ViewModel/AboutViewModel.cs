using System.Reflection;
using UnifiedGUI.Model;

namespace UnifiedGUI.ViewModel
{
    /// <summary>
    /// The About dialog: the program's name and version.
    /// </summary>
    internal class AboutViewModel
    {
        public string Title
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public string Version
        {
            get { return "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToText(); }
        }
    }
}
