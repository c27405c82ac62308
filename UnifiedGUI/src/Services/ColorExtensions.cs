using System.Windows.Media;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Colour text for the viewer's environment settings.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Red, green and blue from 0 to 255, comma separated: Color.FromRgb(255, 0, 51) gives
        /// "255,0,51".
        /// </summary>
        public static string ToCSV(this Color colour)
        {
            return colour.R + "," + colour.G + "," + colour.B;
        }
    }
}
