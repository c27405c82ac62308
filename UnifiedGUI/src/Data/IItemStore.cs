using UnifiedGUI.Framework;
using System.Collections.Generic;


namespace UnifiedGUI.Data
{
    #region Inner Types

    /// <summary>
    /// Interface for any collection of string values (like Most Recently Used lists or Option masks)
    /// </summary>
    public interface IItemStore
    {
        /// <summary>
        /// Returns all the items in the store
        /// </summary>
        /// <returns>A string array</returns>
        string[] ReadItems();

        /// <summary>
        /// Overwrites the store with a new list
        /// </summary>
        /// <param name="entries">The collection of entries</param>
        void WriteItems(IEnumerable<string> entries);
    }
    #endregion Inner Types
}
