using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;

using SylaRa.Core.Logging;
using SylaRa.WpfCore.Resources;

namespace SylaRa.WpfCore.SpeechControl
{
    internal static class SpeechReader
    {
        private static SpeechRecognitionEngine _recognizer;

        /// <summary>
        /// One grammar per Add call, keyed by the identifier Add returns; the grammar's name is that key.
        /// </summary>
        private static readonly Dictionary<string, Grammar> _grammars = new Dictionary<string, Grammar>();

        private static bool _listening;
        private static bool _speaking;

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
            // Created once and then reused. Without an installed recognizer or an audio input the
            // program runs on without speech commands.
            if (_recognizer != null)
                return;

            try
            {
                var recognizer = new SpeechRecognitionEngine();
                recognizer.SetInputToDefaultAudioDevice();
                recognizer.SpeechRecognized += RecognizerOnSpeechRecognized;
                recognizer.RecognizerUpdateReached += (sender, e) => LoadGrammars();
                _recognizer = recognizer;
            }
            catch (InvalidOperationException ex)
            {
                Log.Exception(ex, "Speech recognition is not available");
                return;
            }
            catch (PlatformNotSupportedException ex)
            {
                Log.Exception(ex, "Speech recognition is not available");
                return;
            }

            SpeechWriter.SpeakCompleted += SpeechWriterSpeakCompleted;
            UpdateGrammars();
        }

        private static void RecognizerOnSpeechRecognized(object sender, SpeechRecognizedEventArgs speechRecognizedEventArgs)
        {
            // While the reader speaks, what the microphone hears is its own voice.
            if (_speaking || speechRecognizedEventArgs.Result == null)
                return;

            var phrase = speechRecognizedEventArgs.Result.Text;
            Speak(phrase);
            OnRecognized(phrase);
        }

        public static void Clear()
        {
            lock (_grammars)
                _grammars.Clear();

            UpdateGrammars();
        }

        public static string Add(params string[] words)
        {
            // Each call returns a new GUID string as the key, even for identical words.
            string regKey = Guid.NewGuid().ToString();

            // The words are the alternatives of one grammar, recognized as whole phrases.
            var grammar = new Grammar(new GrammarBuilder(new Choices(words))) { Name = regKey };
            lock (_grammars)
                _grammars.Add(regKey, grammar);

            UpdateGrammars();
            return regKey;
        }

        public static string Add(System.Collections.Generic.IEnumerable<string> words)
        {
            // The sequence is enumerated once. Null words throws ArgumentNullException.
            return Add(words.ToArray());
        }

        public static void Remove(string identifier)
        {
            // An unknown identifier is ignored.
            lock (_grammars)
            {
                if (identifier == null || !_grammars.Remove(identifier))
                    return;
            }

            UpdateGrammars();
        }

        /// <summary>
        /// A running recognizer takes grammar changes only while paused, so it is asked to pause
        /// and LoadGrammars runs when it does; a stopped one takes them at once and starts listening.
        /// </summary>
        private static void UpdateGrammars()
        {
            if (_recognizer == null)
                return;

            if (_listening)
            {
                _recognizer.RequestRecognizerUpdate();
                return;
            }

            LoadGrammars();
            if (_recognizer.Grammars.Count == 0)
                return;

            _recognizer.RecognizeAsync(RecognizeMode.Multiple);
            _listening = true;
        }

        /// <summary>
        /// Unloads the grammars removed since the last call and loads the ones added.
        /// </summary>
        private static void LoadGrammars()
        {
            lock (_grammars)
            {
                foreach (var grammar in _recognizer.Grammars.Where(g => !_grammars.ContainsKey(g.Name)).ToList())
                    _recognizer.UnloadGrammar(grammar);

                foreach (var grammar in _grammars.Values.Where(g => !g.Loaded))
                    _recognizer.LoadGrammar(grammar);
            }
        }

        /// <summary>
        /// Says the phrase heard back; recognition results are ignored until it is said.
        /// </summary>
        private static void Speak(string text)
        {
            _speaking = true;
            SpeechWriter.Speak(text);
        }

        private static void SpeechWriterSpeakCompleted(object sender, EventArgs e)
        {
            _speaking = false;
        }
    }
}
