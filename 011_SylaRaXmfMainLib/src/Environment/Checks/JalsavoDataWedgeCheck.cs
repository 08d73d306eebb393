using System.Diagnostics;
using System.Linq;

namespace SylaRa.Xmf.MainLib.Environment.Checks
{
	/// <summary>
	/// Warns while a process whose name contains "JALSAVO DATA WEDGE" is running; the match is
	/// case-insensitive because the name is upper-cased first.
	/// </summary>
	internal class JalsavoDataWedgeCheck : ISystemCheck
	{

		#region Implementation of ISystemCheck

		public CheckState Check()
		{
			// Lists every process on the machine, so each call has a cost; it runs on each timer
			// tick of the owning model.
			Process[] processes = Process.GetProcesses();
			var running = processes.Any(process => process.ProcessName.ToUpperInvariant().Contains("JALSAVO DATA WEDGE"));
			foreach (var process in processes)
			{
				process.Dispose();
			}

			if (running)
			{
				// Dann meckern, dass nicht gehen sollte
				TitleText = "Jalsavo Data Widget is running - please shut down the Data Widget";

				return CheckState.Warning;
			}

			TitleText = "Jalsavo Data Widget is not running";

			return CheckState.Good;
		}

		public string TitleText
		{
			get;
			set;
		}

		#endregion
	}
}
