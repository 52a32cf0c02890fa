// Stand-in for Microsoft.Speech.Recognition (the Microsoft Speech Platform), which no registry serves
// and which wants a microphone: the recognizer hears typed lines from standard input in place of the
// default audio device, and recognizes each line that is one of the loaded grammars' choices. A
// grammar takes its builder's culture (by default the system's) when it is built, and loads only in
// the recognizer's own.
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

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }

    public class Grammar
    {
        internal readonly string[] Phrases;
        internal readonly CultureInfo Culture;

        public Grammar(GrammarBuilder builder)
        {
            Phrases = builder.Choices.Phrases;
            Culture = builder.Culture;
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

        /// <summary>
        /// The id is ignored, so any string gives the same recognizer; the Speech Platform throws
        /// when no installed recognizer has that id.
        /// </summary>
        public SpeechRecognitionEngine(string recognizerId)
        {
        }

        public static RecognizerInfo[] InstalledRecognizers()
        {
            return new[] { new RecognizerInfo() };
        }

        public RecognizerInfo RecognizerInfo { get; } = new RecognizerInfo();

        /// <summary>
        /// Does nothing: input still comes from Console.In.
        /// </summary>
        public void SetInputToDefaultAudioDevice()
        {
        }

        public void LoadGrammar(Grammar grammar)
        {
            if (grammar.Culture.Name != RecognizerInfo.Culture.Name)
                throw new InvalidOperationException("The grammar's language is not the recognizer's.");
            phrases.AddRange(grammar.Phrases);
        }

        public void RecognizeAsync(RecognizeMode mode)
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    line = line.Trim();
                    // A line that matches no phrase is dropped silently; this stub has no
                    // SpeechRecognitionRejected event.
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
