/*
 * Holds a single string value, which starts empty rather than null.
 */
using System;

namespace UnifiedGUI.VEDrive.Model
{
    class ListItem
    {
        public String Value { get { return _value;} set { _value = value; } }
        private String _value = String.Empty;
    }
}
