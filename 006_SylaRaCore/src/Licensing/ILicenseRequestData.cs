namespace SylaRa.Core.Licensing
{
    using System;

    /// <summary>
    /// Data sent with a licence request. It holds the activation code, the access token, the
    /// machine name and contact details.
    /// </summary>
    public interface ILicenseRequestData
    {
        #region properties

        string ActivationCode { get; }

        string AccessToken { get; }

        string MachineName { get; }

        string Company { get; }

        string JobTitle { get; }

        string Firstname { get; }

        string Surname { get; }

        string StreetAddress { get; }

        string Zip { get; }

        string City { get; }

        string Country { get; }

        string Phone { get; }

        string Email { get; }

        string Password { get; }

        string VatId { get; }

        bool MarketingAccepted { get; }

        /// <summary>
        /// Type of license request
        /// </summary>
        RequestType RequestType { get; set; }
        #endregion
    }

    /// <summary>
    /// Kind of licence request. An activation through the user's account sends its access token
    /// and no activation code.
    /// </summary>
    [Serializable]
    public enum RequestType
    {
        ActivationCode,

        Activate
    }

    /// <summary>
    /// Serializable, so reordering the members changes the stored values.
    /// </summary>
    [Serializable]
    public enum LicenseCategory
    {
        Trial,

        Standard,

        Floating
    }
}
