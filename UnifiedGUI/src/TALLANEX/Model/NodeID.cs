namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// Contains methods for generating unique integer IDs.
    /// </summary>
    internal static class NodeID
    {
        /// <summary>
        /// Resets the ID count.
        /// </summary>
        public static void Reset()
        {
            // Not locked, unlike NextID; calling it while IDs are handed out may reissue IDs
            // already given.
            _nextID = 1;
        }

        /// <summary>
        /// Returns the next available unique ID.
        /// </summary>
        /// <returns>The next integer ID.</returns>
        public static int NextID()
        {
            int id;

            // The lock keeps IDs unique when NextID is called from several threads.
            lock (_IDLock)
            {
                id = _nextID++;
            }

            return id;
        }

        private static int _nextID = 1;
        private static object _IDLock = new object();
    }
}
