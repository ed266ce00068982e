// Stand-in for the Windows speech engine, which Mono lacks: instead of speaking, each message is
// written to standard output as one line "Speech: <text>".
namespace System.Speech.Synthesis {
    public class SpeechSynthesizer {
        public void SpeakAsync(string text) {
            Console.WriteLine("Speech: " + text);
        }

        public void SpeakAsyncCancelAll() {
        }
    }
}
