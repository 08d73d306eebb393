namespace SylaRa.Core.Commands
{
    /// <summary>
    /// Interface for a class which is responsible for managing keyboard shortcuts
    /// </summary>
    public interface IKeyboardShortcutSovereign
    {
        #region methods

        /// <summary>
        /// Called to add the keyboard shortcut described by the command info.
        /// </summary>
        void RegisterShortcut(CommandInfo commandInfo);

        /// <summary>
        /// Removes the shortcut that was registered under this identifier.
        /// </summary>
        void UnregisterShortcut(string identifier);

        #endregion
    }
}
