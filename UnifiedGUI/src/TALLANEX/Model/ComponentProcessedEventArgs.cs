/*
 * Event data that carries a single component name, set once at construction.
 */
using System;

namespace UnifiedGUI.TALLANEX.Model
{
    public class ComponentProcessedEventArgs : EventArgs
    {
        public ComponentProcessedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
