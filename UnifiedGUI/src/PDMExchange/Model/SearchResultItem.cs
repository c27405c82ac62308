using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// One hit of a shape search: the file, its URI for further searches, its thumbnail and the
    /// address of its remote rendering.
    /// </summary>
    internal class SearchResultItem : ISearchItem
    {
        readonly string _name;
        readonly string _uri;
        readonly string _thumbnail;
        readonly string _ivUrl;
        ImageSource _thumbnailImage;

        public SearchResultItem(PDMExchangeModel model, string name, string uri, string thumbnail, string ivUrl)
        {
            _name = name;
            _uri = uri;
            _thumbnail = thumbnail;
            _ivUrl = ivUrl;
        }

        #region ISearchItem

        public string Name { get { return _name; } }

        public string Uri { get { return _uri; } }

        public string IvUrl { get { return _ivUrl; } }

        /// <summary>
        /// The thumbnail's address is read when the view first asks for the image (on the UI
        /// thread); a hit without a thumbnail has no image.
        /// </summary>
        public ImageSource ThumbnailImage
        {
            get
            {
                if (_thumbnailImage == null && !string.IsNullOrEmpty(_thumbnail))
                    _thumbnailImage = new BitmapImage(new System.Uri(_thumbnail));
                return _thumbnailImage;
            }
        }

        #endregion ISearchItem
    }
}
