/*
 * Holds one name/value row of diagnostic information, along with a heading that the constructor's
 * switch derives from the row's category.
 */
using System;

namespace UnifiedGUI.Model
{
    class InfoModel
    {
        public InfoModel (InfoType type, string name, string value )
        {
            // Any InfoType value that is not one of the four listed cases leaves Type null.
            switch(type )
            {
                case InfoType.EnvVar:
                    Type = "Environment Variables"; break;
                case InfoType.Platform:
                    Type = "Platform Information"; break;
                case InfoType.Process:
                    Type = "Process Information"; break;
                case InfoType.System:
                    Type = "System Information"; break;
            }
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Each new member needs a matching case above, or its rows get no heading.
        /// </summary>
        public enum InfoType
        {
            EnvVar,
            Platform,
            Process,
            System
        }

        public string Type { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
