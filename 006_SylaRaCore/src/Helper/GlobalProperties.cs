using System;
using SylaRa.Core.Models;

namespace SylaRa.Core.Helper
{
    /// <summary>
    /// Process-wide flags. IsDebug starts false and notifies when it changes.
    /// </summary>
    public class GlobalProperties : NotifyPropertyChanged
    {
        #region Fields

        private static readonly GlobalProperties _instance = new GlobalProperties();

        private bool _isDebug;

        #endregion // Fields

        #region Constructors

        private GlobalProperties()
        {
            IsMono = Type.GetType("Mono.Runtime") != null;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>Gets the single instance</summary>
        public static GlobalProperties Instance
        {
            get { return _instance; }
        }

        /// <summary>Gets or sets whether the debug mode is active</summary>
        public bool IsDebug
        {
            get { return _isDebug; }
            set
            {
                if (_isDebug == value)
                    return;

                _isDebug = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Gets whether the program runs on Mono</summary>
        public bool IsMono { get; private set; }

        #endregion // Properties
    }
}
