/*
 * Window whose markup is loaded from the compiled XAML resource; during loading, WPF calls Connect
 * for each named element, and connection id 1 supplies the name text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace UnifiedGUI.FileBrowser.View
{
	// Interaction logic for ExternalAppView.xaml
	public class ExternalAppView : Window, IComponentConnector
	{
        internal TextBox nameTextBox;
        private bool _contentLoaded;

        public ExternalAppView()
		{
			InitializeComponent();
		}
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/UnifiedGUI;component/filebrowser/view/externalappview.xaml", System.UriKind.Relative));
        }

        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                nameTextBox = (TextBox)target;
                return;
            }
            _contentLoaded = true;
        }
    }
}
