/*
 * File cache keyed by integer ID. Each ID has viewer, screen, progress, structure and component
 * files, tested with the Has methods and located with the Get methods. Files can be copied in
 * under an ID, listed and cleared, and the cache can be synchronised against an array of IDs.
 */
using System.Collections.Generic;

namespace UnifiedGUI.Services
{
    public interface ICacheService
    {
        bool IsIDClean(int ID);
        bool IsCached(string fileName);

        /// <summary>
        /// preserveFiles is optional and is null when the caller leaves it out.
        /// </summary>
        void ClearFiles(int ID, ICollection<string> preserveFiles = null);
        void ClearXRFiles(string modelName, ICollection<string> preserveFiles = null);
        string CopyFile(string FileName, int ID);
        string[] ListFiles(int ID);
        bool HasViewerFile(int ID);
        bool HasScreenFile(int ID);
        bool HasProgressFile(int ID);
        bool HasProgressXMLFile(int ID);
        bool HasStructureFile(int ID);
        bool HasStructureScreenFile(int ID);
        bool HasStructureProgressFile(int ID);
        bool HasComponentFile(int ID, string name);
        string GetViewerFile(int ID);
        /// <summary>
        /// createDir defaults to true whenever the caller omits it, here and in GetProgressXMLFile.
        /// </summary>
        string GetProgressFile(int ID, bool createDir = true);
        string GetProgressXMLFile(int ID, bool createDir = true);
        string GetScreenFile(int ID);
        string GetStructureFile(int ID);
        string GetStructureScreenFile(int ID);
        string GetStructureProgressFile(int ID);
        string GetStructureProgressXMLFile(int ID);
        string GetComponentPath(int ID);
        string GetComponentFile(int ID, string name);
        string GetIVComponentFile(int ID, string name);
        string GetComponentProgressFile(int ID);
        string[] GetComponents(int ID);
        string[] GetIVComponents(int ID);

        void SynchroniseData(int[] ids);
    }
}
