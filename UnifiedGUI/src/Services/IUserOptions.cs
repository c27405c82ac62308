/*
 * A named user configuration for one translator, stored as pages of name and command items. It can
 * be cleared, activated, removed and saved, and flattened into an array of commands.
 */
using System.Collections.ObjectModel;

namespace UnifiedGUI.Services
{
    public interface IUserOptions
    {
        string CADverter { get; }
        string Name { get; set; }
        string Description { get; set; }
        ObservableCollection<IPageItem> Pages { get; }

        bool IsEmpty { get; }
        bool IsActive { get; set; }
        void Clear();
        IPageItem AddPage(string name);
        void AddData(IPageItem page, string name, string command);
        void Remove();

        string[] GetCommands();
        void Save();
    }
}
