// Stand-in for Rhino.Licensing (not served by any registry here): the exceptions MainModel catches.
namespace Rhino.Licensing
{
    using System;

    /// <summary>
    /// Base of every licence error raised by <see cref="LicenseValidator"/>.
    /// </summary>
    [Serializable]
    public class RhinoLicensingException : Exception
    {
        public RhinoLicensingException(string message) : base(message)
        {
        }

        public RhinoLicensingException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The licence file does not exist.
    /// </summary>
    [Serializable]
    public class LicenseFileNotFoundException : RhinoLicensingException
    {
        public LicenseFileNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The file holds no licence whose signature verifies against the public key.
    /// </summary>
    [Serializable]
    public class LicenseNotFoundException : RhinoLicensingException
    {
        public LicenseNotFoundException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The licence is genuine but its expiration date has passed.
    /// </summary>
    [Serializable]
    public class LicenseExpiredException : RhinoLicensingException
    {
        public LicenseExpiredException(string message) : base(message)
        {
        }
    }
}
