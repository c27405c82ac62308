/*
 * Looks up a string property and an integer index by key.
 */
namespace UnifiedGUI.Services
{
    public interface ISolreliaProps
    {
        int GetIndex(string key);
        string GetProperty(string key);
    }
}
