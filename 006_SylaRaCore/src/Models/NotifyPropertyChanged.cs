/*
 * Gives models a shared PropertyChanged implementation, raised through OnPropertyChanged. When
 * called from a property setter without an argument, it reports that property's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace SylaRa.Core.Models
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Events

        #region Methods

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Methods
    }
}
