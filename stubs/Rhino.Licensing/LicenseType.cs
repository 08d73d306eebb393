// Stand-in for Rhino.Licensing (not served by any registry here): the licence kinds that MainModel maps.
namespace Rhino.Licensing
{
    /// <summary>
    /// Kind of a licence, read from the licence file's <c>type</c> attribute.
    /// </summary>
    public enum LicenseType
    {
        None,
        Trial,
        Standard,
        Personal,
        Floating,
        Subscription
    }
}
