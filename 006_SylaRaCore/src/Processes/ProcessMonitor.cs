/*
 * Watchdog that shows a topmost notice window when a monitored thread stops reporting. Initialize
 * returns the ImAlive delegate, which resets a counter; a separate thread raises the counter every
 * 500 ms, shows the window once it passes six and hides it again after the next reset. Start and
 * Stop switch the loop flag, and Start creates the thread when none is running.
 */
namespace SylaRa.Core.Processes
{
    using System.Threading;
    using System.Windows.Forms;

    internal class ProcessMonitor
    {
        private const int CheckInterval = 500;

        /// <summary>
        /// Seven checks without a reset, the first within 500 ms of the reset, show the window
        /// about three to three and a half seconds after the last ImAlive.
        /// </summary>
        private const int MaxChecks = 6;

        #region constructors and destructors

        public delegate void AliveDelegate();

        #endregion

        #region fields

        private bool _monitoring;

        private int _noResponseCounter;

        private Form _notifyWindow;

        private bool _windowVisible;

        private Thread _worker;

        private readonly object _lock = new object();

        #endregion

        #region methods

        public AliveDelegate Initialize()
        {
            return ImAlive;
        }

        private void ImAlive()
        {
            // Shares the lock with the check loop, so a reset cannot fall between its increment
            // and its test.
            lock (_lock)
            {
                _noResponseCounter = 0;
            }
        }

        public void Start()
        {
            // Set before the thread starts, so its loop does not end at once.
            _monitoring = true;

            // A thread that has already finished cannot be started again, so a new one takes its
            // place. Start after Stop keeps the old thread if its loop has not yet exited.
            if (_worker == null || !_worker.IsAlive)
            {
                _worker = new Thread(ThreadWork);
                _worker.Start();
            }
        }

        public void Stop()
        {
            // The loop sees this only after its current sleep, so one more check may run.
            _monitoring = false;
        }

        private void ThreadWork()
        {
            while (_monitoring)
            {
                lock (_lock)
                {
                    _noResponseCounter++;

                    if (_noResponseCounter > MaxChecks)
                    {
                        ShowHangingWindow();
                    }
                    else
                    {
                        HideHangingWindow();
                    }
                }

                Thread.Sleep(CheckInterval);
            }
        }

        private void HideHangingWindow()
        {
            // Returns only when no window exists; an existing window is hidden on every check
            // while the counter stays low.
            if (!_windowVisible && _notifyWindow == null)
            {
                return;
            }

            _notifyWindow.Hide();
            _windowVisible = false;
        }

        private void ShowHangingWindow()
        {
            if (_windowVisible)
            {
                // Already shown: only repaints it.
                _notifyWindow.Update();
                return;
            }

            if (_notifyWindow == null)
            {
                // Created once and reused for later shows.
                _notifyWindow = new Form
                {
                    Text = "Operation takes longer than expected",
                    Width = 500,
                    Height = 100,
                    TopMost = true,
                    StartPosition = FormStartPosition.CenterScreen
                };
            }

            _notifyWindow.Show();
            _windowVisible = true;
        }
        #endregion
    }
}
