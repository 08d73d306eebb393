/*
 * Keeps one application core for the library, built once with null company and application names
 * and reached through Instance.
 */
using SylaRa.Core.ApplicationFrame;

namespace SylaRa.Xmf.MainLib
{
	/// <summary>
	/// Ядро приложения библиотеки. Singleton - паттерн.
	/// </summary>
	public class AppCore : ApplicationCore
	{
		private static readonly AppCore _instance = new AppCore(null, null);
		public static AppCore Instance
		{ get { return _instance; } }
		
		/// <summary>
		/// Private, so Instance stays the only object.
		/// </summary>
		private AppCore(string companyName, string applicationName)
			: base(companyName, applicationName)
		{
		}

		protected override void Initialization()
		{
			base.Initialization();

		}

	}
}
