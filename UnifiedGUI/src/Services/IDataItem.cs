/*
 * Settable name and command pair, listed in IPageItem.Data.
 */
namespace UnifiedGUI.Services
{
    public interface IDataItem
    {
        string Name { get; set; }
        string Command { get; set; }
    }
}
