// Stand-in for Xamarin.Forms 4.8 (not the real package): parses "{Prefix:Name pos, Key=Value, Key={Nested}}" markup strings.
using System;
using System.Collections.Generic;
using System.Text;

namespace Xamarin.Forms.Xaml
{
    sealed class MarkupNode
    {
        public string TypeName;                                             // as written, maybe "x:Static"
        public List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();  // key null = positional; value string or MarkupNode
    }

    static class MarkupParser
    {
        public static bool IsMarkup(string s) => s != null && s.StartsWith("{", StringComparison.Ordinal) && !s.StartsWith("{}", StringComparison.Ordinal);

        public static string Unescape(string s) => s != null && s.StartsWith("{}", StringComparison.Ordinal) ? s.Substring(2) : s;

        public static MarkupNode Parse(string text)
        {
            int i = 0;
            var node = ParseNode(text, ref i);
            return node;
        }

        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static MarkupNode ParseNode(string s, ref int i)
        {
            SkipWs(s, ref i);
            if (i >= s.Length || s[i] != '{') throw new XamlParseException($"markup must start with '{{': {s}");
            i++;
            SkipWs(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
            var node = new MarkupNode { TypeName = s.Substring(start, i - start) };
            if (node.TypeName.Length == 0) throw new XamlParseException($"markup without a type name: {s}");
            while (true)
            {
                SkipWs(s, ref i);
                if (i >= s.Length) throw new XamlParseException($"unterminated markup: {s}");
                if (s[i] == '}') { i++; return node; }
                if (s[i] == ',') { i++; continue; }
                // one argument: [Name=]value
                string key = null;
                int save = i;
                int j = i;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '.' || s[j] == ':')) j++;
                int k = j;
                while (k < s.Length && char.IsWhiteSpace(s[k])) k++;
                if (j > i && k < s.Length && s[k] == '=')
                {
                    key = s.Substring(i, j - i);
                    i = k + 1;
                    SkipWs(s, ref i);
                }
                else i = save;
                object value = ParseValue(s, ref i);
                node.Args.Add(new KeyValuePair<string, object>(key, value));
            }
        }

        static object ParseValue(string s, ref int i)
        {
            if (i < s.Length && s[i] == '{')
            {
                if (i + 1 < s.Length && s[i + 1] == '}')
                {
                    i += 2;
                    return ReadRaw(s, ref i);
                }
                return ParseNode(s, ref i);
            }
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                char q = s[i++];
                var sb = new StringBuilder();
                while (i < s.Length && s[i] != q)
                {
                    if (s[i] == '\\' && i + 1 < s.Length) i++;
                    sb.Append(s[i++]);
                }
                i++;
                return sb.ToString();
            }
            return ReadRaw(s, ref i);
        }

        static string ReadRaw(string s, ref int i)
        {
            var sb = new StringBuilder();
            int depth = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { sb.Append(s[i + 1]); i += 2; continue; }
                if (c == '{') depth++;
                else if (c == '}') { if (depth == 0) break; depth--; }
                else if (c == ',' && depth == 0) break;
                sb.Append(c);
                i++;
            }
            return sb.ToString().Trim();
        }
    }
}
