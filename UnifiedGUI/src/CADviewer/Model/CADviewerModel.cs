using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADviewer.Model
{
    /// <summary>
    /// CADviewerModel is a model that works with the CADviewerViewModel
    /// </summary>
    class CADviewerModel : PropertyNotifyBase
    {
        public const string NAME = "Viewer";
        public const string ICON = "viewer_2_16.png";           

        private string _mainImage = null;
        private ICADviewerController _controller;

        /// <summary>
        /// Initializes a new instance of the CADviewerModel class.
        /// </summary>
        /// <param name="controller">CADviewer controller</param>
        public CADviewerModel(ICADviewerController controller)
        {            
            _controller = controller;
            // listen for changes in the controller - so they can also be made
            // visible in this Model
            _controller.PropertyChanged += (s,a) => 
            {
                if (a.PropertyName == "IsShowing")
                {
                    OnPropertyChanged("IsViewing");
                }
            };
        }

        public System.Windows.UIElement RendererView 
        {
            get{ return _controller.RendererView; }
        }
        public bool IsViewing
        {
            get { return _controller.IsShowing; }
        }

        public string MainImage
        {
            get { return _mainImage; }
            set
            {
                if (_mainImage != value)
                {
                    _mainImage = value;
                    OnPropertyChanged("MainImage");
                }
            }
        }        
    }
}
