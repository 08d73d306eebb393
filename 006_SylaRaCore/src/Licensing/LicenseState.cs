namespace SylaRa.Core.Licensing
{
    using System;

    /// <summary>
    /// PageMangerModel opens the home page only when the state is Valid. Every other state leads to
    /// the InvalidLicense page.
    /// </summary>
    [Serializable]
    public enum LicenseState
    {
        /// <summary>
        /// Default state before any check has run.
        /// </summary>
        Unknown,

        /// <summary>
        /// The license is expired
        /// </summary>
        Expired,

        /// <summary>
        /// The license is valid
        /// </summary>
        Valid,
        
        /// <summary>
        /// The license was not found
        /// </summary>
        NotFound,

        /// <summary>
        /// The license is invalid 
        /// </summary>
        Invalid,

        /// <summary>
        /// The license is valid but this machine is not authorized
        /// </summary>
        WrongMachine,

        /// <summary>
        /// The license was signed by a wrong authority
        /// </summary>
        UnknownAuthority,

        /// <summary>
        /// The file which describes the authorities is missing
        /// </summary>
        AuthorityFileMissing,
    }
}
