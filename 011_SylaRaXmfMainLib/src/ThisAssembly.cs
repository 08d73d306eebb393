using System.Reflection;

[assembly: AssemblyVersion(ThisAssembly.AssemblyVersion)]
[assembly: AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
[assembly: AssemblyConfiguration(ThisAssembly.AssemblyConfiguration)]
[assembly: AssemblyInformationalVersion(ThisAssembly.AssemblyInformationalVersion)]
[assembly: AssemblyCompany(ThisAssembly.AssemblyCompany)]
[assembly: AssemblyProduct(ThisAssembly.AssemblyProduct)]
[assembly: AssemblyCopyright(ThisAssembly.AssemblyCopyright)]

internal sealed class ThisAssembly
{
    internal const string CommitHash = "0d63900155d0050daea8a741c6f474d71c71a195";
    internal const string AssemblyCompany = "SylaRa GmbH";
    internal const string AssemblyProduct = "Novo-Gloss Multi Gauge";
    internal const string AssemblyCopyright = "Copyright © 2013-2020 SylaRa GmbH. All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// Appends the first seven characters of CommitHash, upper-cased, to the version; keep the two
    /// in step when either changes.
    /// </summary>
    internal const string AssemblyInformationalVersion = "1.3.0.0-0D63900";
    internal const string AssemblyVersion = "1.3.0.0";
    internal const string AssemblyFileVersion = "1.3.0.0";

    /// <summary>
    /// The constructor is private, so the class serves only as a holder of constants.
    /// </summary>
    private ThisAssembly()
    {
    }
}
