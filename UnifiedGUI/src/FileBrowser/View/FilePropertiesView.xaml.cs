/*
 * Code-behind of the file properties window; it only loads its markup.
 */
using System.Windows;

namespace UnifiedGUI.FileBrowser.View
{
    public partial class FilePropertiesView : Window
    {
        public FilePropertiesView()
        {
            InitializeComponent();
        }
    }
}
