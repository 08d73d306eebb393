/*
 * Runs every discovered ISystemCheck on a ten-second timer and records each check's latest
 * CheckState and the worst state across all of them. It raises OnStateChanged when any check's
 * state differs from the previous run. The constructor instantiates the checks and seeds each one
 * with Unknown. StartMonitoring runs one pass at once on the caller's thread and then starts the
 * timer, whose ticks arrive on thread-pool threads. _checking makes an overlapping tick return
 * instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using Timer = System.Timers.Timer;

namespace SylaRa.Xmf.MainLib.Environment
{
	public class SystemCheckModel : NotifyBaseModel
	{
		#region members

		public event EventHandler<EventArgs> OnStateChanged;
		private readonly Dictionary<ISystemCheck, CheckState> _checks = new Dictionary<ISystemCheck, CheckState>();
		/// <summary>
		/// The interval is in milliseconds, so 10000 means one run every ten seconds.
		/// </summary>
		private readonly Timer _checkTimer = new Timer(10000);
		private bool _running = false;
		private bool _checking = false;
		#endregion

		public SystemCheckModel(IBaseModel parent) : base(parent)
		{
			// Get all Models implementing ISystemCheck
			var types = TypeHelper.GetTypesWithInterface<ISystemCheck>();

			foreach (var type in types)
			{
				// A type without a public parameterless constructor throws here, and that
				// exception is not caught.
				var check = Activator.CreateInstance(type) as ISystemCheck;

				if (check == null)
				{
					Log.Error(ErrorCodes.Get("E7K5D2V"), type.ToString());
					continue;
				}

				// Initialize all dictionary entries with "Unknown"
				_checks.Add(check, CheckState.Unknown);
			}

			_checkTimer.Elapsed += RunTests;
			WorstState = CheckState.Unknown;
		}

		#region Properties

		public Dictionary<ISystemCheck, CheckState> Checks
		{
			get
			{
				return _checks;
			}
		}

		public CheckState WorstState { get; set; }

		#endregion

		#region Methods

		private void RunTests(object sender = null, ElapsedEventArgs elapsedEventArgs = null)
		{
			if (_checking == true)
			{
				// Do not lock - there is no need to wait another run
				return;
			}

			_checking = true;
			try
			{
				// Results are gathered first because _checks cannot be written to while it is
				// being enumerated.
				var results = new Dictionary<ISystemCheck, CheckState>();

				foreach (var systemCheck in _checks)
				{
					results.Add(systemCheck.Key, systemCheck.Key.Check());
				}

				bool changed = false;
				var worst = CheckState.Unknown;

				foreach (var result in results)
				{
					// Worst is the highest CheckState value found; with no checks it stays
					// Unknown.
					if (result.Value > worst)
					{
						worst = result.Value;
					}

					if (_checks[result.Key] != result.Value)
					{
						changed = true;
						_checks[result.Key] = result.Value;
					}
				}

				WorstState = worst;

				// A change in WorstState alone raises nothing; only a change in some check's own
				// state triggers the event.
				if (changed)
				{ 
					RaiseStateChanged();
				}
			}
			finally
			{
				// Cleared even when a check throws, so later ticks run again.
				_checking = false;
			}
		}

		public override void Destroy(DestroyReason reason, string details)
		{
			StopMonitoring();
		}

		public void StartMonitoring()
		{
			if (_running == true)
			{
				return;
			}

			_running = true;
			RunTests();
			_checkTimer.Start();
		}

		public void StopMonitoring()
		{
			if (_running == false)
			{
				return;
			}
			
			_checkTimer.Stop();
			_running = false;
		}


		#endregion

		#region Events

		private void RaiseStateChanged()
		{
			OnStateChanged?.Invoke(this, null);
		}


		#endregion
	}
}
