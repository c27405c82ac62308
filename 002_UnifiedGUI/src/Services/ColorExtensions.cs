using System.Globalization;
using System.Windows.Media;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Colour text for the viewer's environment settings.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Red, green and blue from 0 to 1, comma separated: Color.FromRgb(255, 0, 51) gives
        /// "1,0,0.2".
        /// </summary>
        public static string ToCSV(this Color colour)
        {
            return string.Join(",",
                (colour.R / 255.0).ToString("0.###", CultureInfo.InvariantCulture),
                (colour.G / 255.0).ToString("0.###", CultureInfo.InvariantCulture),
                (colour.B / 255.0).ToString("0.###", CultureInfo.InvariantCulture));
        }
    }
}
