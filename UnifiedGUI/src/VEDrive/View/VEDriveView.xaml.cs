/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UnifiedGUI.VEDrive.View
{
    public partial class VEDriveView : UserControl
    {
        public VEDriveView()
        {
            InitializeComponent();
        }
    }
}
