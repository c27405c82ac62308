/*
 * Event data that carries one integer count, set at construction and read-only afterward.
 */
using System;

namespace UnifiedGUI.TALLANEX.Model
{
    public class ComponentCountEventArgs : EventArgs
    {
        public ComponentCountEventArgs(int count)
        {
            this.Count = count;
        }

        public int Count { get; private set; }
    }
}
