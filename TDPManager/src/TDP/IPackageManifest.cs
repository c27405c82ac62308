/*
 * Contract for a package manifest that records each entry's root and attached flags, lists root
 * files, removes entries, saves to a file or stream and signals modification.
 */
using System;
using System.IO;

namespace TDPManager.TDP
{
    internal interface IPackageManifest
    {
        #region Events
        event Action ModifiedHandler;
        #endregion

        #region Methods
        void AddEntry(string name, bool isRoot);
        bool IsRoot(string name);
        bool IsAttached(string name);
        void Remove(string name);
        void Save(Stream writeStream);
        void Save(string file);
        void SetRoot(string name, bool isRoot);
        void SetAttached(string name, bool isAttached);
        string[] GetRootFiles();
        #endregion
    }
}
