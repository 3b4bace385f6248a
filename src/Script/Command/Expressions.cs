/*
 * Holds the script's integer and string variables and evaluates expression strings against them.
 * Assign and Compare each build a Parser over the text, which reads it by recursive descent and
 * writes assignments straight into the owner's dictionaries, so an error part-way through an
 * Assign keeps the assignments already made: in "a = 1 2", a becomes 1 before the leftover "2" is
 * rejected. ToJson and FromJson carry both dictionaries as JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// The save's script variables and the expressions of set_expression(...), if(...), else if(...) and a choice's @if(...).
    /// Assign: assignments separated by ';' or ',': `name = expr`, `name += expr`, `name -= expr`; a double-quoted
    /// string on the right sets (=) or appends to (+=) a string variable.
    /// Compare: integers, names (unknown = 0), + - * / %, == != &lt; &gt; &lt;= &gt;=, &amp;&amp; || !, parentheses;
    /// true when non-zero. Names are letters, digits, '_' and '.'. A malformed expression is logged and is false (or assigns nothing).
    /// </summary>
    public class Expressions
    {
        public Dictionary<string, int> Variables { get; } = new Dictionary<string, int>();
        public Dictionary<string, string> StringVariables { get; } = new Dictionary<string, string>();

        public string ToJson()
        {
            // Serializes the two public dictionary properties.
            return JsonConvert.SerializeObject(this);
        }

        public void FromJson(string json)
        {
            Variables.Clear();
            StringVariables.Clear();
            // Populating fills the existing dictionaries, so the Clear calls above are what drop
            // keys absent from the JSON.
            if (!string.IsNullOrWhiteSpace(json))
                JsonConvert.PopulateObject(json, this);
        }

        public void Assign(string expr)
        {
            if (string.IsNullOrWhiteSpace(expr))
                return;
            try
            {
                var p = new Parser(expr, this);
                // The end check before each assignment lets a trailing ';' or ',' pass, as in
                // "a=1;"; an empty middle segment such as "a=1;;b=2" fails in Name().
                do
                {
                    if (!p.AtEnd())
                        p.Assignment();
                } while (p.Accept(";") || p.Accept(","));
                p.ExpectEnd();
            }
            catch (Exception e) when (e is FormatException || e is ArithmeticException)
            {
                Debug.LogWarning("set_expression(" + expr + "): " + e.Message);
            }
        }

        public bool Compare(string expr)
        {
            if (string.IsNullOrWhiteSpace(expr))
                return false;
            try
            {
                var p = new Parser(expr, this);
                // "3 > 2" gives 1, true; an unknown name alone gives 0, false.
                int v = p.Expression();
                p.ExpectEnd();
                return v != 0;
            }
            catch (Exception e) when (e is FormatException || e is ArithmeticException)
            {
                Debug.LogWarning("if(" + expr + "): " + e.Message);
                return false;
            }
        }

        int Get(string name)
        {
            int v;
            // Only the integer dictionary is read; string variables never take part in an
            // expression.
            return Variables.TryGetValue(name, out v) ? v : 0;
        }

        // Recursive descent over the text: each method reads one level of precedence.
        class Parser
        {
            readonly string s;
            readonly Expressions vars;
            int pos;

            public Parser(string text, Expressions owner)
            {
                s = text;
                vars = owner;
            }

            void SkipSpace()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                    ++pos;
            }

            public bool AtEnd()
            {
                SkipSpace();
                return pos >= s.Length;
            }

            public void ExpectEnd()
            {
                if (!AtEnd())
                    throw new FormatException("unexpected '" + s.Substring(pos) + "'");
            }

            // Reads op if it comes next (and is not the start of a longer operator such as "==" for "=").
            public bool Accept(string op)
            {
                SkipSpace();
                if (string.CompareOrdinal(s, pos, op, 0, op.Length) != 0)
                    return false;
                int end = pos + op.Length;
                // Keeps an operator ending in one of these characters from matching the front of a
                // longer one: at "==", Accept("=") fails, so Assign("a == 1") throws instead of
                // assigning.
                if (end < s.Length && "=<>!&|".IndexOf(op[op.Length - 1]) >= 0 && s[end] == '=')
                    return false;
                pos = end;
                return true;
            }

            static bool IsNameChar(char c)
            {
                return char.IsLetterOrDigit(c) || c == '_' || c == '.';
            }

            string Name()
            {
                SkipSpace();
                int start = pos;
                while (pos < s.Length && IsNameChar(s[pos]))
                    ++pos;
                // A name may not start with a digit: "2a = 1" fails here, while in an expression
                // "2a" reads the number 2 and then fails at the leftover "a".
                if (pos == start || char.IsDigit(s[start]))
                    throw new FormatException("name expected at '" + s.Substring(start) + "'");
                return s.Substring(start, pos - start);
            }

            public void Assignment()
            {
                string name = Name();
                string op = Accept("+=") ? "+=" : Accept("-=") ? "-=" : Accept("=") ? "=" : null;
                if (op == null)
                    throw new FormatException("'=', '+=' or '-=' expected after " + name);
                SkipSpace();
                // The string is taken verbatim up to the next quote, with no escapes. s = "ab"
                // then s += "c" gives "abc"; += on an unset name gives just "c"; -= on a string
                // throws.
                if (pos < s.Length && s[pos] == '"')
                {
                    int end = s.IndexOf('"', pos + 1);
                    if (end < 0 || op == "-=")
                        throw new FormatException("bad string assignment to " + name);
                    string text = s.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                    string old;
                    vars.StringVariables[name] = op == "+=" && vars.StringVariables.TryGetValue(name, out old) ? old + text : text;
                    return;
                }
                int v = Expression();
                // += and -= start an unknown name from 0: n += 2 on a missing n stores 2.
                vars.Variables[name] = op == "=" ? v : op == "+=" ? vars.Get(name) + v : vars.Get(name) - v;
            }

            /// <summary>
            /// Precedence from lowest: ||, &amp;&amp;, comparisons, + and -, * / and %, unary, then
            /// parentheses, numbers and names. Both sides are always evaluated, so "0 &amp;&amp;
            /// 1/0" throws and Compare returns false.
            /// </summary>
            public int Expression()
            {
                int v = And();
                while (Accept("||"))
                {
                    int r = And();
                    v = (v != 0 || r != 0) ? 1 : 0;
                }
                return v;
            }

            int And()
            {
                int v = Comparison();
                while (Accept("&&"))
                {
                    int r = Comparison();
                    v = (v != 0 && r != 0) ? 1 : 0;
                }
                return v;
            }

            int Comparison()
            {
                int v = Sum();
                while (true)
                {
                    bool b;
                    if (Accept("==")) b = v == Sum();
                    else if (Accept("!=")) b = v != Sum();
                    else if (Accept("<=")) b = v <= Sum();
                    else if (Accept(">=")) b = v >= Sum();
                    else if (Accept("<")) b = v < Sum();
                    else if (Accept(">")) b = v > Sum();
                    else return v;
                    // Comparisons chain left to right on 0/1 results: "3 > 2 > 1" is (3 > 2) = 1,
                    // then 1 > 1, giving 0.
                    v = b ? 1 : 0;
                }
            }

            int Sum()
            {
                int v = Product();
                while (true)
                {
                    if (Accept("+")) v += Product();
                    else if (Accept("-")) v -= Product();
                    else return v;
                }
            }

            int Product()
            {
                int v = Unary();
                while (true)
                {
                    // C# integer division truncates toward zero: -7 / 2 is -3 and -7 % 2 is -1; a
                    // zero divisor throws DivideByZeroException.
                    if (Accept("*")) v *= Unary();
                    else if (Accept("/")) v /= Unary();
                    else if (Accept("%")) v %= Unary();
                    else return v;
                }
            }

            int Unary()
            {
                // Unary operators nest by recursion: "--3" is 3, "!5" is 0 and "!0" is 1.
                if (Accept("!")) return Unary() == 0 ? 1 : 0;
                if (Accept("-")) return -Unary();
                if (Accept("+")) return Unary();
                return Primary();
            }

            int Primary()
            {
                if (Accept("("))
                {
                    int v = Expression();
                    if (!Accept(")"))
                        throw new FormatException("')' expected");
                    return v;
                }
                SkipSpace();
                if (pos < s.Length && char.IsDigit(s[pos]))
                {
                    int start = pos;
                    while (pos < s.Length && char.IsDigit(s[pos]))
                        ++pos;
                    // A literal too large for int, such as 99999999999, throws OverflowException.
                    return int.Parse(s.Substring(start, pos - start), CultureInfo.InvariantCulture);
                }
                // Anything else must be a name; a stray symbol such as '#' makes Name() throw.
                return vars.Get(Name());
            }
        }
    }
}
