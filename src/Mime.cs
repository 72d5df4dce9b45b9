/*
 * Parses the text of a MIME part into its Content-* header attributes and its body. ParseMime
 * normalizes line endings and reads the leading header lines. A header line ending in a semicolon
 * is joined with the lines after it, and each joined header goes to ParseMimeAttribute, which
 * splits it into a name, a value and parameters. The first non-blank line that does not start with
 * Content- ends the headers, and it and every later line become the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Hydrurga {
    public class Mime {
        /// <summary>
        /// A header must start with Content- and a colon, matched case-insensitively; a line such
        /// as Subject: ends the header section.
        /// </summary>
        private static Regex rAttributeStart = new Regex(
            @"^Content-\S+:",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        /// <summary>
        /// A semicolon at the end of a line, optionally followed by whitespace, means the header
        /// continues on the next line.
        /// </summary>
        private static Regex rAttributeContinue = new Regex(
            @";\s*$",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        /// <summary>
        /// A quoted value runs to the closing quote, taking a doubled quote inside it as part of the
        /// value; an unquoted value runs to the next semicolon or whitespace. Whatever follows is
        /// kept in params for rAttributeParam.
        /// </summary>
        private static Regex rAttribute = new Regex(
            @"^(?<name>Content-((?!:)\S)+):\s*(""(?<escaped_value>([^""]|"""")*)""|(?<value>((?!;)\S)+))\s*(?<params>.*)$",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        /// <summary>
        /// The match is not anchored, so text between parameters that does not fit is skipped; e.g.
        /// params "; charset=utf-8; name="a""b"" give charset=utf-8 and name=a"b after unescaping.
        /// </summary>
        private static Regex rAttributeParam = new Regex(
            @";\s*(?<name>((?!=)\S)+)=\s*(""(?<escaped_value>([^""]|"""")*)""|(?<value>((?!;)\S)+))\s*",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        public static MimeContent ParseMime(string Text) {
            // CRLF is replaced before lone CR so that a CRLF pair counts as one line break, not
            // two.
            string[] lines = Text.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
            return ParseMime(lines);
        }
        public static MimeContent ParseMime(string[] Lines) {
            List<MimeAttribute> Attributes = new List<MimeAttribute>();
            List<string> CurrentLines = new List<string>();
            List<string> ContentLines = new List<string>();
            for (int i = 0; i < Lines.Length; i++) {
                string line = Lines[i];
                // Blank lines are dropped anywhere in the header section, so the blank line
                // between headers and body is not kept in the body.
                if (string.Equals(line.Trim(), "")) {
                    continue;
                }
                bool isParsing = false;
                // Only a line that would start a new attribute is tested; a continuation line is
                // appended even if it does not start with Content-.
                if (CurrentLines.Count == 0) {
                    if (!rAttributeStart.Match(line).Success) {
                        // Copies from i onward unchanged, including later blank lines and any
                        // later Content- lines.
                        for (int j = i; j < Lines.Length; j++) {
                            ContentLines.Add(Lines[j]);
                        }
                        break;
                    }
                }
                CurrentLines.Add(line);
                isParsing = rAttributeContinue.Match(line).Success;
                if (!isParsing) {
                    // Lines are joined with no separator, so "Content-Type: text/plain;" and "
                    // charset=utf-8" become "Content-Type: text/plain; charset=utf-8".
                    Attributes.Add(ParseMimeAttribute(string.Join("", CurrentLines.ToArray())));
                    CurrentLines.Clear();
                }
            }
            // Flushes a header whose last line still ended in a semicolon when the input ran out.
            if (CurrentLines.Count > 0) {
                Attributes.Add(ParseMimeAttribute(string.Join("", CurrentLines.ToArray())));
                CurrentLines.Clear();
            }
            // Keys are case-sensitive, so the last of several headers with the same name wins,
            // while content-type and Content-Type stay as separate entries.
            Dictionary<string, MimeAttribute> Metas = new Dictionary<string, MimeAttribute>();
            foreach (MimeAttribute Attribute in Attributes) {
                if (Metas.ContainsKey(Attribute.Name)) {
                    Metas[Attribute.Name] = Attribute;
                } else {
                    Metas.Add(Attribute.Name, Attribute);
                }
            }
            // The body is rejoined with CRLF, and is an empty string when there are no body lines.
            string Value = string.Join("\r\n", ContentLines.ToArray());
            return new MimeContent() {
                Metas = Metas,
                Value = Value
            };
        }
        private static MimeAttribute ParseMimeAttribute(string Text) {
            Match m = rAttribute.Match(Text);
            if (!m.Success) {
                // A Content- header with nothing after the colon fails this match, and the
                // ArgumentException propagates out of ParseMime.
                throw new ArgumentException();
            }
            string Name = m.Result("${name}");
            string Value = m.Result("${value}");
            string EscapedValue = m.Result("${escaped_value}");
            // An empty value group means the quoted branch matched, so doubled quotes in it are
            // collapsed to one.
            if (string.Equals(Value, "")) {
                Value = EscapedValue.Replace("\"\"", "\"");
            }
            string Params = m.Result("${params}");
            Dictionary<string, string> Parameters = new Dictionary<string, string>();
            foreach (Match Param in rAttributeParam.Matches(Params)) {
                string ParamName = Param.Result("${name}");
                string ParamValue = Param.Result("${value}");
                string ParamEscapedValue = Param.Result("${escaped_value}");
                if (string.Equals(ParamValue, "")) {
                    ParamValue = ParamEscapedValue.Replace("\"\"", "\"");
                }
                // Parameter names are case-sensitive, and a repeated name keeps its last value.
                if (Parameters.ContainsKey(ParamName)) {
                    Parameters[ParamName] = ParamValue;
                } else {
                    Parameters.Add(ParamName, ParamValue);
                }
            }
            return new MimeAttribute() {
                Name = Name,
                Value = Value,
                Parameters = Parameters
            };
        }
    }
}
