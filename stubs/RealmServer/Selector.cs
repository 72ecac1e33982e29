// Stand-in for the realm server: the event selectors it evaluates, in their plain forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// A selector on an event's properties: comparisons <c>name op literal</c> (op one of
    /// = &lt;&gt; &lt; &gt; &lt;= &gt;=; a literal is a number, a 'string', TRUE or FALSE) joined by AND and OR,
    /// AND binding first. Anything else is refused with a FormatException.
    /// </summary>
    internal class Selector
    {
        private static readonly Regex sToken = new Regex(
            @"\G\s*(?:(?<str>'(?:[^']|'')*')|(?<num>[+-]?\d+(?:\.\d+)?)|(?<op><>|<=|>=|=|<|>)|(?<id>[A-Za-z_$][\w.$]*))");

        // Each inner list is a run of comparisons joined by AND; the lists are joined by OR.
        private readonly List<List<Comparison>> myTerms = new List<List<Comparison>>();

        private Selector()
        {
        }

        /// <summary>
        /// The selector the text gives; null for no text, which lets every event through.
        /// </summary>
        public static Selector Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            List<Match> tokens = new List<Match>();
            int at = 0;
            while (at < text.Length && text.Substring(at).Trim().Length > 0)
            {
                Match token = sToken.Match(text, at);
                if (!token.Success)
                {
                    throw new FormatException("Unexpected text at " + at + " in selector " + text);
                }
                tokens.Add(token);
                at = token.Index + token.Length;
            }
            Selector selector = new Selector();
            List<Comparison> term = new List<Comparison>();
            selector.myTerms.Add(term);
            for (int i = 0; ; i += 4)
            {
                if (i + 3 > tokens.Count || !tokens[i].Groups["id"].Success || isKeyword(tokens[i])
                    || !tokens[i + 1].Groups["op"].Success)
                {
                    throw new FormatException("Expected name op literal in selector " + text);
                }
                term.Add(new Comparison(tokens[i].Value, tokens[i + 1].Value, literal(tokens[i + 2], text)));
                if (i + 3 == tokens.Count)
                {
                    return selector;
                }
                string join = tokens[i + 3].Value.Trim().ToUpperInvariant();
                if (join == "OR")
                {
                    term = new List<Comparison>();
                    selector.myTerms.Add(term);
                }
                else if (join != "AND")
                {
                    throw new FormatException("Expected AND or OR in selector " + text);
                }
            }
        }

        /// <summary>
        /// Whether the selector (null: none) lets the event through.
        /// </summary>
        public static bool Matches(Selector selector, nPublished evt)
        {
            return selector == null || selector.matches(evt.getDictionary());
        }

        private bool matches(fEventDictionary properties)
        {
            foreach (List<Comparison> term in myTerms)
            {
                if (term.TrueForAll(c => c.Holds(properties)))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool isKeyword(Match token)
        {
            string word = token.Value.Trim().ToUpperInvariant();
            return word == "AND" || word == "OR" || word == "TRUE" || word == "FALSE";
        }

        private static object literal(Match token, string text)
        {
            if (token.Groups["str"].Success)
            {
                string quoted = token.Groups["str"].Value;
                return quoted.Substring(1, quoted.Length - 2).Replace("''", "'");
            }
            if (token.Groups["num"].Success)
            {
                return double.Parse(token.Groups["num"].Value, CultureInfo.InvariantCulture);
            }
            string word = token.Value.Trim().ToUpperInvariant();
            if (word == "TRUE" || word == "FALSE")
            {
                return word == "TRUE";
            }
            throw new FormatException("Expected a literal in selector " + text);
        }

        private class Comparison
        {
            private readonly string myName;
            private readonly string myOp;
            private readonly object myLiteral;

            public Comparison(string name, string op, object literal)
            {
                myName = name.Trim();
                myOp = op.Trim();
                myLiteral = literal;
            }

            /// <summary>
            /// A missing property, or one of another kind than the literal, fails the comparison.
            /// </summary>
            public bool Holds(fEventDictionary properties)
            {
                object value = properties == null ? null : properties.get(myName);
                int order;
                if (myLiteral is double && isNumber(value))
                {
                    order = Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo((double)myLiteral);
                }
                else if (myLiteral is string && (value is string || value is char))
                {
                    order = string.CompareOrdinal(value.ToString(), (string)myLiteral);
                }
                else if (myLiteral is bool && value is bool)
                {
                    order = ((bool)value).CompareTo((bool)myLiteral);
                }
                else
                {
                    return false;
                }
                switch (myOp)
                {
                    case "=": return order == 0;
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": return order <= 0;
                    default: return order >= 0;
                }
            }

            private static bool isNumber(object value)
            {
                return value is int || value is long || value is short || value is byte
                    || value is double || value is float;
            }
        }
    }
}
