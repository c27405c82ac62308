/*
 * Defines a package entry with its size and modification time, each also as text. Also defines a
 * manifest that adds entries, marks each as root or attached, removes entries and saves to a
 * stream. The manifest raises a bool-returning ModifiedHandler.
 */
using System;

namespace UnifiedGUI.TDP.Model
{
  public interface IPackageEntry
  {
    string Name { get; }
    long Size { get; }
    string SizeText { get; }
    DateTime LastModified { get; }
    string LastModifiedText { get; }
    bool IsDirectory { get; }
  }

  interface IPackageManifest
  {

    event Func<bool> ModifiedHandler;

    void AddEntry(string name, bool isRoot);

    bool IsRoot(string name);

    bool IsAttached(string name);

    void Remove(string name);

    void Save(System.IO.Stream writeStream);

    bool SetRoot(string name, bool isRoot);

    bool SetAttached(string name, bool isAttached);
  }
}
