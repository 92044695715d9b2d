// Stand-in for XamarinFastEntry.Behaviors (not the real package): masks an Entry's text by '#' (digit) and 'X' (letter or digit) positions and truncates it to MaxLength.
using System.Text;
using Xamarin.Forms;

namespace XamarinFastEntrySample.FastEntry
{
    public class XamarinFastEntryBehaviour : Behavior<Entry>
    {
        public static readonly BindableProperty MaskProperty =
            BindableProperty.Create(nameof(Mask), typeof(string), typeof(XamarinFastEntryBehaviour), null);

        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(XamarinFastEntryBehaviour), int.MaxValue);

        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = entry.Text;
            if (string.IsNullOrEmpty(text)) return;
            var shaped = Apply(text);
            if (shaped != text) entry.Text = shaped;
        }

        static bool IsSlot(char c) => c == '#' || c == 'X';

        internal string Apply(string text)
        {
            var mask = Mask;
            if (!string.IsNullOrEmpty(mask))
            {
                var literals = new StringBuilder();
                foreach (var c in mask) if (!IsSlot(c)) literals.Append(c);
                var input = new StringBuilder();
                foreach (var c in text) if (literals.ToString().IndexOf(c) < 0) input.Append(c);

                var output = new StringBuilder();
                var i = 0;
                foreach (var m in mask)
                {
                    if (i >= input.Length) break;
                    if (!IsSlot(m)) { output.Append(m); continue; }
                    while (i < input.Length && !(m == '#' ? char.IsDigit(input[i]) : char.IsLetterOrDigit(input[i]))) i++;
                    if (i >= input.Length) break;
                    output.Append(input[i++]);
                }
                var result = output.ToString();
                while (result.Length > 0 && !IsSlot(mask[result.Length - 1])) result = result.Substring(0, result.Length - 1);
                text = result;
            }
            if (MaxLength >= 0 && text.Length > MaxLength) text = text.Substring(0, MaxLength);
            return text;
        }
    }
}
