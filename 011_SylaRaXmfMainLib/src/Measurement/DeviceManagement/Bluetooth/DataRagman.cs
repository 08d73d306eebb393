/*
 * Cuts incoming text into lines and collects the lines between an SOF line and an EOF line into
 * one batch, raised through OnBatch. Text without a final '\n' waits in _lineBuffer for the next
 * Feed call.
 */
using System;
using System.Text;
using SylaRa.Core.Logging;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Bluetooth
{
    internal class DataRagman : IDisposable
    {
        private readonly StringBuilder _sb = new StringBuilder();
        private readonly StringBuilder _lineBuffer = new StringBuilder();

        public event EventHandler<DataEventArgs> OnBatch;
        public event Action OnDataFed;

        private bool _startDetected;

        public void Feed(string data)
        {
            foreach (var c in data)
            {
                if (c == '\n') // end of line
                {
                    FeedLine(_lineBuffer.ToString() + '\n');
                    _lineBuffer.Clear();
                }
                else
                {
                    _lineBuffer.Append(c);
                }
            }

        }

        private void FeedLine(string data)
        {
            lock (_sb)
            {
                var readLine = data.Trim();

                if (readLine.Equals("SOF"))
                {
                    Log.Advanced("SOF found");

                    // OnDataFed fires only when SOF arrives with nothing collected, and SOF always
                    // discards what was collected, so text from an unfinished batch is dropped.
                    if (_sb.Length == 0)
                    {
                        var action = OnDataFed;
                        if (action != null) action();
                    }

                    _sb.Length = 0;
                    _startDetected = true;
                }
                else if (readLine.Equals("EOF"))
                {
                    Log.Advanced("EOF found");

                    // An EOF without an earlier SOF discards the text instead of raising OnBatch.
                    if (_startDetected)
                    {
                        var s = _sb.ToString();

                        EventHandler<DataEventArgs> handler = OnBatch;

                        if (handler != null) handler(this, new DataEventArgs(s));
                    }

                    _sb.Length = 0;
                    _startDetected = false;
                }
                else
                {
                    if (!String.IsNullOrEmpty(data))
                        _sb.Append(data);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
