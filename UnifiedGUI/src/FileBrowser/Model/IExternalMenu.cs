using System.Windows;

namespace UnifiedGUI.FileBrowser.Model
{
    #region Inner Types

    /// <summary>
    /// Interface to a custom action (defined by external code)
    /// </summary>
    internal interface IExternalMenu
    {
        string Name { get; }

        /// <summary>
        /// Takes the same file array as Execute, so a menu can inspect the selection before acting
        /// on it.
        /// </summary>
        bool CanExecute(string[] files);

        void Execute(string[] files);
    }

    /// <summary>
    /// Interface to a custom action container (defined by external code)
    /// </summary>
    internal interface IMenuItemContainer
    {
        /// <summary>
        /// Menus are added to a container one at a time.
        /// </summary>
        void AddMenu(IExternalMenu menuItem);
    }
    #endregion Inner Types
}
