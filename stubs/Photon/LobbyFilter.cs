// Stand-in for the Photon server's SQL lobby filter: evaluates a JoinRandomRoom filter over a room's lobby properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static partial class PhotonNetwork
{
    // Grammar: or := and {OR and}; and := term {AND term}; term := '(' or ')' | value op value;
    // value := name | number | 'text' | "text". Comparisons with a missing property are NULL (SQL three-valued logic).
    static class LobbyFilter
    {
        sealed class Token { public char kind; public string text; public double number; }

        public static Func<Func<string, object>, bool?> Parse(string sql)
        {
            var tokens = Tokenize(sql);
            int pos = 0;
            var expr = ParseOr(tokens, ref pos);
            if (pos != tokens.Count) throw new FormatException("unexpected '" + tokens[pos].text + "'");
            return expr;
        }

        static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new FormatException("unterminated string");
                        if (s[i] == c) { if (i + 1 < s.Length && s[i + 1] == c) { sb.Append(c); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Token { kind = 's', text = sb.ToString() });
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    string text = s.Substring(start, i - start);
                    list.Add(new Token { kind = 'n', text = text, number = double.Parse(text, CultureInfo.InvariantCulture) });
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    string word = s.Substring(start, i - start), upper = word.ToUpperInvariant();
                    // Only AND and OR become keywords here; NOT, LIKE, IN, BETWEEN and other words
                    // that an SQLite WHERE clause accepts are read as property names, so a filter
                    // using them throws a FormatException instead of being evaluated.
                    list.Add(upper == "AND" || upper == "OR" ? new Token { kind = 'k', text = upper } : new Token { kind = 'i', text = word });
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "==") { list.Add(new Token { kind = 'o', text = two }); i += 2; }
                    else if ("=<>()-".IndexOf(c) >= 0) { list.Add(new Token { kind = 'o', text = c.ToString() }); i++; }
                    else throw new FormatException("unexpected character '" + c + "'");
                }
            }
            return list;
        }

        static bool Is(List<Token> t, int pos, char kind, string text) { return pos < t.Count && t[pos].kind == kind && t[pos].text == text; }

        static Func<Func<string, object>, bool?> ParseOr(List<Token> t, ref int pos)
        {
            var left = ParseAnd(t, ref pos);
            while (Is(t, pos, 'k', "OR"))
            {
                pos++;
                var l = left; var r = ParseAnd(t, ref pos);
                left = v => l(v) | r(v);
            }
            return left;
        }

        static Func<Func<string, object>, bool?> ParseAnd(List<Token> t, ref int pos)
        {
            var left = ParseTerm(t, ref pos);
            while (Is(t, pos, 'k', "AND"))
            {
                pos++;
                var l = left; var r = ParseTerm(t, ref pos);
                left = v => l(v) & r(v);
            }
            return left;
        }

        static Func<Func<string, object>, bool?> ParseTerm(List<Token> t, ref int pos)
        {
            if (Is(t, pos, 'o', "("))
            {
                pos++;
                var inner = ParseOr(t, ref pos);
                if (!Is(t, pos, 'o', ")")) throw new FormatException("missing ')'");
                pos++;
                return inner;
            }
            var a = ParseValue(t, ref pos);
            if (pos >= t.Count || t[pos].kind != 'o' || t[pos].text == "(" || t[pos].text == ")" || t[pos].text == "-")
                throw new FormatException("comparison expected");
            string op = t[pos++].text;
            var b = ParseValue(t, ref pos);
            return v => Compare(a(v), b(v), op);
        }

        static Func<Func<string, object>, object> ParseValue(List<Token> t, ref int pos)
        {
            if (pos >= t.Count) throw new FormatException("value expected");
            var tok = t[pos++];
            if (tok.kind == 'o' && tok.text == "-" && pos < t.Count && t[pos].kind == 'n') { double d = -t[pos++].number; return v => d; }
            if (tok.kind == 'n') { double d = tok.number; return v => d; }
            if (tok.kind == 's') { string s = tok.text; return v => s; }
            if (tok.kind == 'i') { string name = tok.text; return v => v(name); }
            throw new FormatException("value expected at '" + tok.text + "'");
        }

        static bool? Compare(object a, object b, string op)
        {
            if (a == null || b == null) return null;
            int c = IsNumber(a) && IsNumber(b)
                ? Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture))
                : string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
            switch (op)
            {
                case "=": case "==": return c == 0;
                case "<>": case "!=": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        static bool IsNumber(object o)
        {
            return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong
                || o is float || o is double || o is decimal;
        }
    }
}
