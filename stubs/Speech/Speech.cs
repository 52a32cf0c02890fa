// Stand-in for Microsoft.Speech.Recognition (the Microsoft Speech Platform), which no registry serves
// and which wants a microphone: the recognizer hears typed lines from standard input in place of the
// default audio device, and recognizes each line that is one of the loaded grammars' choices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Microsoft.Speech.Recognition
{
    public enum RecognizeMode { Single, Multiple }

    public class RecognizerInfo
    {
        public string Id { get { return "TypedLines"; } }
        public CultureInfo Culture { get { return new CultureInfo("ru-RU"); } }
    }

    public class Choices
    {
        internal readonly string[] Phrases;

        public Choices(params string[] phrases)
        {
            Phrases = phrases;
        }
    }

    public class GrammarBuilder
    {
        internal readonly Choices Choices;

        public GrammarBuilder(Choices alternateChoices)
        {
            Choices = alternateChoices;
        }

        public CultureInfo Culture { get; set; }
    }

    public class Grammar
    {
        internal readonly GrammarBuilder Builder;

        public Grammar(GrammarBuilder builder)
        {
            Builder = builder;
        }
    }

    public class RecognizedWordUnit
    {
        public string Text { get; internal set; }
    }

    public class RecognitionResult
    {
        public RecognizedWordUnit[] Words { get; internal set; }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        public RecognitionResult Result { get; internal set; }
    }

    public class SpeechRecognitionEngine
    {
        private readonly List<string> phrases = new List<string>();

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        public SpeechRecognitionEngine()
        {
        }

        public SpeechRecognitionEngine(string recognizerId)
        {
        }

        public static RecognizerInfo[] InstalledRecognizers()
        {
            return new[] { new RecognizerInfo() };
        }

        public void SetInputToDefaultAudioDevice()
        {
        }

        public void LoadGrammar(Grammar grammar)
        {
            phrases.AddRange(grammar.Builder.Choices.Phrases);
        }

        public void RecognizeAsync(RecognizeMode mode)
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!phrases.Contains(line))
                        continue;
                    RecognizedWordUnit[] words = Array.ConvertAll(line.Split(' '), w => new RecognizedWordUnit { Text = w });
                    SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs { Result = new RecognitionResult { Words = words } });
                    if (mode == RecognizeMode.Single)
                        break;
                }
            }) { IsBackground = true }.Start();
        }
    }
}
