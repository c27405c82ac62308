using System;

namespace UnifiedGUI.Model
{
    static class VersionExtensions
    {
        /// <summary>
        /// Revision is padded to three digits: 3.1.7 becomes "3.1.007"; Build is not shown.
        /// </summary>
        public static string ToText(this Version version)
        {
            return String.Format("{0}.{1}.{2:000}", version.Major, version.Minor, version.Revision);
        }
    }
}
