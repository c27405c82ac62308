/*
 * Holds the viewer's light intensity, highlight colour and two background colours. The constructor
 * loads them from the property service, falling back to defaults, but does not send them to the
 * viewer; the setters only change fields, and ApplyChanges both saves all four and pushes them to
 * the controller as one settings string. Reset restores the defaults and applies them at once.
 */
using System.Globalization;
using System.Windows.Media;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADviewer.Model
{
    class ViewerSettingsModel
    {
        /// <summary>
        /// Keys written into the settings string sent to the viewer, distinct from the keys used
        /// for saved properties below.
        /// </summary>
        private const string LIGHT_INTENSITY = "VIEWER_LIGHTS_INTENSITY";
        private const string HIGHLIGHT_COLOUR = "VIEWER_HIGHLIGHT_COLOUR";
        private const string BACKGROUND_COLOURS = "VIEWER_BACKGROUND_COLOURS";

        private const string PROPERTY_LIGHT_INTENSITY = "CADviewer.LightIntensity";
        private const string PROPERTY_HIGHLIGHT_COLOUR = "CADviewer.HighlightColour";
        private const string PROPERTY_BACKGROUND_UPPER = "CADviewer.UpperColour"; 
        private const string PROPERTY_BACKGROUND_LOWER = "CADviewer.LowerColour";

        private const float DEFAULT_LIGHT = 0.25f;
        private const HighlightColourValue DEFAULT_HIGHLIGHT = HighlightColourValue.RED;
        /// <summary>
        /// Readonly fields rather than const because Color is a struct with no compile-time
        /// constant form; FromRgb sets alpha to 255.
        /// </summary>
        private readonly Color DEFAULT_UPPER = Color.FromRgb(135, 206, 250);
        private readonly Color DEFAULT_LOWER = Color.FromRgb(207, 231, 255);

        private readonly ICADviewerController _cadViewer;
        private readonly IPropertyService _propertyService;
        public ViewerSettingsModel( ICADviewerController cadViewer, IPropertyService propertyService)
        {
            _cadViewer = cadViewer;
            _propertyService = propertyService;
            LightIntensity = _propertyService.Get<float>(PROPERTY_LIGHT_INTENSITY, DEFAULT_LIGHT);
            HighlightColour = _propertyService.Get<HighlightColourValue>(PROPERTY_HIGHLIGHT_COLOUR, DEFAULT_HIGHLIGHT);
            BackgroundUpper = _propertyService.Get<Color>(PROPERTY_BACKGROUND_UPPER, DEFAULT_UPPER);
            BackgroundLower = _propertyService.Get<Color>(PROPERTY_BACKGROUND_LOWER, DEFAULT_LOWER);
        }
        public HighlightColourValue HighlightColour { get; set; }
        public float LightIntensity { get; set; }
        public Color BackgroundUpper { get; set; }
        public Color BackgroundLower { get; set; }


        /// <summary>
        /// Also overwrites the saved properties, since ApplyChanges writes them before updating the
        /// viewer.
        /// </summary>
        public void Reset()
        {
            LightIntensity = DEFAULT_LIGHT;
            HighlightColour = DEFAULT_HIGHLIGHT;
            BackgroundUpper = DEFAULT_UPPER;
            BackgroundLower = DEFAULT_LOWER;
            ApplyChanges();
        }

        public void ApplyChanges()
        {
            _propertyService.Set<float>(PROPERTY_LIGHT_INTENSITY, LightIntensity);
            _propertyService.Set<HighlightColourValue>(PROPERTY_HIGHLIGHT_COLOUR, HighlightColour);
            _propertyService.Set<Color>(PROPERTY_BACKGROUND_UPPER, BackgroundUpper);
            _propertyService.Set<Color>(PROPERTY_BACKGROUND_LOWER, BackgroundLower);


            // Builds "KEY = value;" pairs, for example "VIEWER_LIGHTS_INTENSITY = 0.25;" for the
            // default. The value is written with the invariant culture, so the decimal separator is
            // always a point.
            string properties = LIGHT_INTENSITY + " = " + LightIntensity.ToString(CultureInfo.InvariantCulture) + ";";
            // The enum's ToString gives its member name, so the default writes
            // "VIEWER_HIGHLIGHT_COLOUR = RED;".
            properties += HIGHLIGHT_COLOUR + " = " + HighlightColour.ToString() + ";";
            // The lower colour is written before the upper one, the reverse of the order used
            // elsewhere, so swapping the two calls changes what the viewer receives.
            properties += BACKGROUND_COLOURS + " = " +
                          ColorExtensions.ToCSV(BackgroundLower) + "," +
                          ColorExtensions.ToCSV(BackgroundUpper) + ";";

            // The bool result is ignored; the controller already turns plug-in exceptions into
            // false and a log entry.
            _cadViewer.SetEnvironment(properties);
        }
        
    }
}
