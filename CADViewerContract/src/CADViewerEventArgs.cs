/*
 * Packages an event kind and the integer IDs it concerns for EventHandler subscribers; both are
 * set once in the constructor.
 */
using System;

namespace CADViewerContract
{
    public class CADviewerEventArgs : EventArgs
    {
        private readonly CADviewerEventType _type;
        private readonly int[] _ids;

        public CADviewerEventArgs(CADviewerEventType type, int[] ids)
        {
            _type = type;
            _ids = ids;
        }

        public CADviewerEventType Type { get { return _type; } }
        /// <summary>
        /// Hands back the array given to the constructor, not a copy.
        /// </summary>
        public int[] IDs { get { return _ids; } }
    }
}
