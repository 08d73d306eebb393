/*
 * Speaks text aloud through one synthesizer, created on the first Speak call and reused
 * afterwards. The end of each utterance is passed on through SpeakCompleted, which SpeechReader
 * uses to stop ignoring what the microphone hears.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;

namespace SylaRa.WpfCore.SpeechControl
{
    internal static class SpeechWriter
    {
        private static SpeechSynthesizer _synth;

        #region Event -- SpeakCompleted

        public static event EventHandler SpeakCompleted;

        #endregion Event

        // Method to send text to be spoken.
        public static void Speak(string text)
        {           
            if (_synth == null)
            {
                _synth = new SpeechSynthesizer();
                var voices = _synth.GetInstalledVoices();
                // Prefers a female en-GB voice, then any female voice. If neither is installed,
                // the synthesizer keeps its default voice.
                var voice = voices.FirstOrDefault(v => Equals(v.VoiceInfo.Gender, VoiceGender.Female) && v.VoiceInfo.Culture.Name == "en-GB");
                if (voice == null)
                    voice = voices.FirstOrDefault(v => Equals(v.VoiceInfo.Gender, VoiceGender.Female));

                if (voice != null)
                    _synth.SelectVoice(voice.VoiceInfo.Name);

                _synth.SetOutputToDefaultAudioDevice();
                _synth.SpeakCompleted += SynthSpeakCompleted;
            }
            // Queues the text and returns without waiting for it to be spoken.
            _synth.SpeakAsync(text);
        }

        private static void SynthSpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            var handler = SpeakCompleted;
            if (handler != null)
                handler(sender, e);
        }
    }
}
