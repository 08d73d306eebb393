/*
 * Adapts an execute delegate and an optional predicate into a command. CanExecute needs both the
 * base check and the predicate to pass. Execute logs a description of the call, then runs the
 * delegate.
 */
using System;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.Commands {
    public class DelegateCommand : BaseCommand{
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _executeAction;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
        {
            _executeAction = executeAction;
            _canExecute = canExecute;
        }

        public DelegateCommand( Action<object> executeAction) : this(executeAction, null) {}

        public object Context { get; set; }

        public override bool CanExecute(object parameter)
        {
            var result = base.CanExecute(parameter);
            // Without a predicate the base result alone decides; a false base result skips the
            // predicate.
            return result && (_canExecute == null || _canExecute(parameter));
        }

        public override void Execute(object parameter)
        {
            // The log entry is written before the action runs, so it appears even if the action
            // throws.
            Log.Command( FormatCommand( parameter));
            _executeAction(parameter);
        }

        public void Execute()
        {
            Execute( null);
        }

        /// <summary>
        /// With Title "Save" the text reads "DelegateCommand: Save: method, target, context". A
        /// null Title leaves that segment empty, because null formats as empty.
        /// </summary>
        protected override string FormatCommand( object context) {
            var logMessage = "{0}: {1}{2}, {3}, {4}".FormatInvariant(
                GetType().Name,
                Title != null ? Title + ": " : null,  
                _executeAction.Method, 
                _executeAction.Target,
                context);
            return logMessage;
        }
    }
}
