/*
 * Holds the branding texts given to an export module. The interface exposes them read-only, while
 * ExportBranding lets the caller set each one.
 */
namespace SylaRa.Xmf.Entities.Export {
public interface IExportBranding
{
  string UserCompanyName { get; }

  string CompanyName { get; }

  string ProductName { get; }

  string CompanyWebsite { get; }

  string ProductWebsite { get; }

  string CompanyLogoFileName { get; }

  string ProductVersion { get; }
}


	/// <summary>
	/// A plain settable holder; each property stays null until it is assigned.
	/// </summary>
	public class ExportBranding : IExportBranding
	{
		public string UserCompanyName { get; set; }

		public string CompanyName { get; set; }

		public string ProductName { get; set; }

		public string CompanyWebsite { get; set; }

		public string ProductWebsite { get; set; }

		public string CompanyLogoFileName { get; set; }

		public string ProductVersion { get; set; }
	}
}
