/*
 * Read-only view of one package entry, with its size and modification time as text.
 */
namespace TDPManager.TDP
{
    public interface IPackageEntry
    {
        #region Public properties
        string Name { get; }
        string Size { get; }
        string LastModified { get; }
        bool IsDirectory { get; }
        #endregion
    }
}
