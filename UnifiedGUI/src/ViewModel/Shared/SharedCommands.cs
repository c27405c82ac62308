using UnifiedGUI.Framework;

namespace UnifiedGUI.ViewModel.Shared
{
    /// <summary>
    /// Contains <see cref="System.Windows.Input.ICommand"/>s for sharing between view-model objects of this application.
    /// </summary>
    public static class SharedCommands
    {
        #region Layout Commands
        /// <summary>
        /// <see cref="CommandProxy"/> for changing to a single-picture layout.
        /// </summary>
        public static CommandProxy SingleLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for changing to a dual-picture East-West layout.
        /// </summary>
        public static CommandProxy EWLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for changing to a dual-picture North-South layout.
        /// </summary>
        public static CommandProxy NSLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for changing to a single-picture layout, with History.
        /// </summary>
        public static CommandProxy VerticalLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for changing to a dual-picture East-West layout, with History.
        /// </summary>
        public static CommandProxy HorizontalLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for saving the current layout.
        /// </summary>
        public static CommandProxy SaveLayoutCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for toggling the North-South and East-West layouts.
        /// </summary>
        public static CommandProxy HorizontalCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for toggling the single-picture and dual-picture layouts.
        /// </summary>
        public static CommandProxy VerticalCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for changing the layout currently in use.
        /// </summary>
        public static CommandProxy LayoutCommand = new CommandProxy();
        #endregion

        #region UI Commands
        /// <summary>
        /// <see cref="CommandProxy"/> for showing (or not) a panel.
        /// </summary>
        public static CommandProxy ShowPanelCommand = new CommandProxy();
        #endregion

        #region Application Commands
        /// <summary>
        /// <see cref="CommandProxy"/> for opening a model in a plugin.
        /// </summary>
        public static CommandProxy OpenCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for running a command in the background.
        /// </summary>
        public static CommandProxy RunCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for performing an action when files are dropped onto a panel or the File Browser.
        /// </summary>
        public static CommandProxy DropCommand = new CommandProxy();
        /// <summary>
        /// <see cref="CommandProxy"/> for launching a VR session.
        /// </summary>
        public static CommandProxy LaunchXR = new CommandProxy();
        #endregion
    }
}
