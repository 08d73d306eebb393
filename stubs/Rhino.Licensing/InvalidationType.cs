// Stand-in for Rhino.Licensing (not served by any registry here): why a licence stopped being valid.
namespace Rhino.Licensing
{
    /// <summary>
    /// Reason passed with <see cref="LicenseValidator.LicenseInvalidated"/>.
    /// </summary>
    public enum InvalidationType
    {
        CannotGetNewLicense,
        TimeExpired
    }
}
