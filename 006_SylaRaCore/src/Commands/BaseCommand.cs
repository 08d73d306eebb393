/*
 * Serves as a base for bindable commands. CanExecute allows execution by default, and Execute logs
 * each invocation as a line built by FormatCommand, which derived classes can change. Title and
 * the computed CanBeExecuted raise PropertyChanged, so a view can bind to them directly.
 * CanExecuteChanged is a separate event raised through OnCanExecuteChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SylaRa.Core.ApplicationFrame;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.Commands
{
    public abstract class BaseCommand : ICommand, INotifyPropertyChanged
    {
        #region Fields

        private String _title;

        #endregion // Fields

        #region Properties

        public String Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        #endregion // Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Events

        #region Methods

        /// <summary>
        /// Returns true unless overridden, so a derived command with no override is always enabled.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Evaluates CanExecute with a null parameter, so an override that needs a parameter sees
        /// null here.
        /// </summary>
        public bool CanBeExecuted => CanExecute(null);

        /// <summary>
        /// Writes only a log entry; any real work comes from an override.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            Log.Command(FormatCommand(parameter));
        }

        #endregion // Methods

        #region Events

        public event EventHandler CanExecuteChanged;

        protected void OnCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;

            // Tells command sources to query CanExecute again; derived commands call it when their
            // state changes.
            if (handler != null)
                handler(this, new EventArgs());
        }

        #endregion // Events

        protected virtual String FormatCommand(object context)
        {
            // The log text is the runtime type name plus the context, for example "SaveCommand:
            // report.txt".
            var msg = "{0}: {1}".FormatInvariant(GetType().Name, context);

            return msg;
        }

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ///<summary>Notifies the this command instance that its <see cref="CanBeExecuted"/> property has changed.</summary>
        public void NotifyCanBeExecuted()
        {
            // Because CanBeExecuted is computed, bindings learn of a change only through this
            // call; it does not raise CanExecuteChanged.
            OnPropertyChanged("CanBeExecuted");
        }
    }
}
