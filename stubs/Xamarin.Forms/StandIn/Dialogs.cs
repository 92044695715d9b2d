// Stand-in only (not in Xamarin.Forms): what dialogs were shown, how the "user" answers them, and which URIs the phone was asked to open.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.StandIn
{
    public static class Dialogs
    {
        public sealed class Shown
        {
            public string Kind;
            public string Title;
            public string Message;
            public string[] Buttons;
            public string Answer;
            public string Input;
            public override string ToString() => $"{Kind}: {Title} / {Message} [{string.Join(", ", Buttons ?? Array.Empty<string>())}] -> {Answer}";
        }

        static readonly List<Shown> s_history = new List<Shown>();
        static readonly Queue<string> s_answers = new Queue<string>();

        public static IReadOnlyList<Shown> History
        {
            get { lock (s_history) return s_history.ToArray(); }
        }

        // Queued answers, taken in order (lock the queue when enqueuing from another thread while dialogs may be shown).
        public static Queue<string> Answers => s_answers;

        // Records a dialog; returns the next queued answer, else the first non-null button.
        public static string Answer(string kind, string title, string message, params string[] buttons)
        {
            string answer;
            lock (s_answers) answer = s_answers.Count > 0 ? s_answers.Dequeue() : buttons?.FirstOrDefault(b => b != null);
            Add(new Shown { Kind = kind, Title = title, Message = message, Buttons = buttons ?? Array.Empty<string>(), Answer = answer });
            return answer;
        }

        // A prompt: the queued answer is the typed text (the cancel text means cancelled → null); with nothing queued the initial value is accepted.
        internal static string Prompt(string title, string message, string accept, string cancel, string initialValue)
        {
            bool had;
            string queued = null;
            lock (s_answers)
            {
                had = s_answers.Count > 0;
                if (had) queued = s_answers.Dequeue();
            }
            string typed = had ? (queued == cancel ? null : queued) : initialValue;
            Add(new Shown { Kind = "prompt", Title = title, Message = message, Buttons = new[] { accept, cancel }, Answer = had ? queued : accept, Input = typed });
            return typed;
        }

        // Records something shown that takes no answer (a toast, a loading indicator...).
        public static Shown Record(string kind, string title, string message, params string[] buttons)
        {
            var shown = new Shown { Kind = kind, Title = title, Message = message, Buttons = buttons ?? Array.Empty<string>() };
            Add(shown);
            return shown;
        }

        static void Add(Shown shown)
        {
            lock (s_history) s_history.Add(shown);
        }

        public static void Clear()
        {
            lock (s_history) s_history.Clear();
            lock (s_answers) s_answers.Clear();
        }
    }

    public static class Opened
    {
        // Lock the list when reading it while the app may be adding to it.
        public static List<string> Uris { get; } = new List<string>();
    }
}
