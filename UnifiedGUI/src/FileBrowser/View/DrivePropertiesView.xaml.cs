/*
 * Code-behind of the drive properties window; it only loads its markup.
 */
using System.Windows;

namespace UnifiedGUI.FileBrowser.View
{
    public partial class DrivePropertiesView : Window
    {
        public DrivePropertiesView()
        {
            InitializeComponent();
        }
    }
}
