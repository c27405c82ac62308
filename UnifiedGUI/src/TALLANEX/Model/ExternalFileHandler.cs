/*
 * Decides whether an external file is used in place or as a cached copy, and deletes a file only
 * when the cache reports holding it.
 */
using System.IO;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.Model
{
    static class ExternalFileHandler
    {
        private const string IS_LINKED = "TALLANEX.ExternalFiles.IsLinked";

        public static string ResolveFile(string fileName, int id)
        {
            // Linking is on unless the setting turns it off; only then is a cached copy keyed by
            // id made.
            if (ServiceLocator.Property.Get(IS_LINKED, true))
                return fileName;

            return ServiceLocator.Cache.CopyFile(fileName, id);
        }

        public static void RemoveFile(string fileName)
        {
            if (ServiceLocator.Cache.IsCached(fileName))
                File.Delete(fileName);
        }
    }
}
