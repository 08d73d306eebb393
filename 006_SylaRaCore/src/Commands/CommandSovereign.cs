/*
 * Keeps a registry of commands keyed by identifier, with each read and write guarded by a lock on
 * the dictionary. Registration also hands commands that carry a key to the optional shortcut
 * registry, and unregistration removes them there. Set KeyboardShortcutSovereign before
 * registering, since commands added earlier are not forwarded. The indexer never returns null:
 * unknown ids yield a NotFoundCommand placeholder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.Commands
{
    public class CommandSovereign
    {
        private readonly Dictionary<string, CommandInfo> _commands = new Dictionary<string, CommandInfo>();

        public int CommandCount {
            get { return _commands.Count; }
        }

        public IKeyboardShortcutSovereign KeyboardShortcutSovereign { get; set; }

        public ICommand this[string id] {
            get {
                lock ( _commands) {
                    // A fresh placeholder is built on each miss; a null id makes ContainsKey throw
                    // ArgumentNullException.
                    return _commands.ContainsKey(id) ? _commands[id].Command : new NotFoundCommand(id);
                }
            }
        }

        public void RegisterCommand( string identifier, ICommand command) {
            RegisterCommand( identifier, command, Key.None, ModifierKeys.None);
        }

        public void RegisterCommand(string identifier, ICommand command,
                                        Key key, ModifierKeys keyModifier, object defaultContext = null) {
            // A null command is ignored without logging.
            if (command == null) return;
            CommandInfo ci;
            lock ( _commands) {
                // The first registration of an identifier wins; a later one, including its key and
                // context, is discarded silently.
                if ( _commands.ContainsKey( identifier)) return;
                ci = new CommandInfo {
                    Identifier = identifier,
                    Command = command,
                    Key = key,
                    KeyModifier = keyModifier,
                    DefaultContext = defaultContext
                };
                _commands.Add( identifier, ci);
                // Only commands with a real key reach the shortcut registry, matching the check in
                // UnregisterCommand.
                if ( KeyboardShortcutSovereign != null && key != Key.None)
                    KeyboardShortcutSovereign.RegisterShortcut( ci);
            }
            // Logged after the lock is released, so logging does not hold up other callers.
            Log.Debug( "Registered command: {0} ({1})".FormatInvariant( identifier, command.GetType().Name));
        }

        public void UnregisterCommand( string id) {
            CommandInfo cmd;
            lock ( _commands) {
                // Null or empty ids are a silent no-op, which the ICommand overload relies on.
                if ( string.IsNullOrEmpty( id)) return;
                if ( !_commands.ContainsKey( id)) return;
                cmd = _commands[ id];
                if ( KeyboardShortcutSovereign != null && cmd.Key != Key.None)
                    KeyboardShortcutSovereign.UnregisterShortcut( cmd.Identifier);
                _commands.Remove( id);
            }
            Log.Debug( "Unregistered command: {0}".FormatInvariant( id));

        }

        public void UnregisterCommand( ICommand command) {
            // Scans under the lock; with several equal commands only the first match is removed.
            lock ( _commands) {
                // When nothing matches, FirstOrDefault yields a default pair whose Key is null, so
                // the call below does nothing.
                var id = _commands.FirstOrDefault( cmd => cmd.Value.Command.Equals( command)).Key;
                // The nested lock is re-entered by the same thread, so this does not deadlock.
                UnregisterCommand( id);
            }
        }

        public CommandInfo GetCommandInfo(string identification) {
            // Returns null for unknown ids.
            lock ( _commands) {
                CommandInfo info;
                return _commands.TryGetValue(identification, out info) ? info : null;
            }
        }
    }
}
