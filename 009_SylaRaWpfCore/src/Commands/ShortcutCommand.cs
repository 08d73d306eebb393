using System;
using System.Windows.Input;

namespace SylaRa.WpfCore.Commands
{
    // Used for shortcuts so they can be unregistered
    internal class ShortcutCommand : RoutedCommand
    {
        /// <summary>
        /// Carries the identifier so a shortcut binding can be matched to its registration.
        /// </summary>
        public ShortcutCommand(String identifier)
        {
            Identifier = identifier;
        }

        public String Identifier { get; set; }
    }
}
