using System;
using System.Linq;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;

using SylaRa.WpfCore.Resources;

namespace SylaRa.WpfCore.SpeechControl
{
    internal static class SpeechReader
    {
               

        #region Event -- Recognized --

        private static EventHandler<string> _recognized;

        public static event EventHandler<string> Recognized
        {
            add
            {
                // Lock-free subscribe. Delegates are immutable, so a combined copy is swapped in
                // only if no other thread changed the field meanwhile. Otherwise it retries, with
                // SpinWait backing off between attempts.
                var spinWait = new SpinWait();
                do
                {
                    var handler = _recognized;
                    var newHandler = (EventHandler<string>)Delegate.Combine(handler, value);
                    if (Interlocked.CompareExchange(ref _recognized, newHandler, handler) == handler)
                        break;
                    spinWait.SpinOnce();
                } while (true);
            }
            remove
            {
                // Same retry loop as add, but removing the handler.
                var spinWait = new SpinWait();
                do
                {
                    var handler = _recognized;
                    var newHandler = (EventHandler<string>)Delegate.Remove(handler, value);
                    if (Interlocked.CompareExchange(ref _recognized, newHandler, handler) == handler)
                        break;
                    spinWait.SpinOnce();
                } while (true);
            }
        }

        private static void OnRecognized(string phrase)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null delegate.
            EventHandler<string> handler = _recognized;
            if (handler != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(
                    () => handler(null, phrase)), new object[0]);
        }
        #endregion Event

        public static void Initialize()
        {            
        }

        private static void RecognizerOnSpeechRecognized(object sender, SpeechRecognizedEventArgs speechRecognizedEventArgs)
        {
            
        }

        public static void Clear()
        {            
        }

        public static string Add(params string[] words)
        {
            // Each call returns a new GUID string as the key, even for identical words.
            string regKey = Guid.NewGuid().ToString();
           
            return regKey;
        }

        public static string Add(System.Collections.Generic.IEnumerable<string> words)
        {
            // The sequence is enumerated once. Null words throws ArgumentNullException.
            return Add(words.ToArray());
        }

        public static void Remove(string identifier)
        {            
        }

        private static void Speak(string text)
        {            
        }

        private static void SpeechWriterSpeakCompleted(object sender, EventArgs e)
        {            
        }
    }
}
