/*
 * Bundles a command with its identifier, shortcut key and modifiers, and an optional default
 * context.
 */
using System.Windows.Input;

namespace SylaRa.Core.Commands
{
    public class CommandInfo
    {
        public string Identifier { get; set; }
        public ICommand Command { get; set; }
        public Key Key { get; set; }
        public ModifierKeys KeyModifier { get; set; }
        public object DefaultContext { get; set; }
    }
}
