using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;
using Tortevik.Slack.Models;
using Tortevik.Utils;

namespace Tortevik.Slack
{
    /// <summary>
    /// Provides helper methods for Slack.
    /// </summary>
    public static class SlackUtils
    {
        /// <summary>
        /// Built once per process. Each modifier changes serialization of its own model type only.
        /// Without these options, emoji, verbatim and an empty image title are always written.
        /// </summary>
        public static readonly JsonSerializerOptions JsonSerializerOptions;

        static SlackUtils()
        {
            var typeInfoResolver =  new DefaultJsonTypeInfoResolver();
            typeInfoResolver.Modifiers.Add(SlackMessage.ElementTypeInfoResolver);
            typeInfoResolver.Modifiers.Add(SectionBlock.ElementTypeInfoResolver);
            typeInfoResolver.Modifiers.Add(PlainTextElement.ElementTypeInfoResolver);
            typeInfoResolver.Modifiers.Add(MarkdownTextElement.ElementTypeInfoResolver);
            typeInfoResolver.Modifiers.Add(ImageBlock.ElementTypeInfoResolver);

            JsonSerializerOptions = new JsonSerializerOptions
            {
                IncludeFields = false,
                WriteIndented = false,
                TypeInfoResolver = typeInfoResolver
            };
        }

        /// <summary>
        /// Bounds are inclusive: with 1 and 3, "" and "abcd" throw while "abc" passes. A null
        /// string throws NullReferenceException.
        /// </summary>
        internal static void EnsureStringLengthIsRange(string s, int minLength, int maxLength, string propertyName)
        {
            if (s.Length < minLength || s.Length > maxLength)
            {
                throw new SlackException(
                    string.Format(SlackStrings.ERROR_StringPropertyValueLength, propertyName, minLength, maxLength)
                );
            }
        }

        /// <summary>
        /// Creates a Slack link.
        /// </summary>
        /// <param name="url">The URL path of the link.</param>
        /// <param name="title">The title of the link. If not provided, only the URL path will be rendered.</param>
        /// <returns>The created link.</returns>
        public static string FormatLink(string url, string? title = null)
        {
            // A null or empty title gives "<url>"; otherwise FormatLink("u", "t") gives "<u|t>".
            // Neither part is escaped.
            return string.IsNullOrEmpty(title) ? $"<{url}>" : $"<{url}|{title}>";
        }

        /// <summary>
        /// Removes the trailing whitespace from each line of the text as well as a whitespace from empty lines
        /// and deletes whitespace from the end of the text.
        /// </summary>
        /// <param name="text">The text to normalize.</param>
        /// <returns>The normalized text.</returns>
        public static string NormalizeLineBreak(string text)
        {
            // The lines from SplitToLines are rejoined with a single '\n'.
            return string.Join('\n', text.SplitToLines());
        }

        private static readonly Regex SpecialChars = new Regex(@"[\*`~_]", RegexOptions.Multiline);

        /// <summary>
        /// Escapes the special characters in the text so that it will not be displayed as formatted markdown.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped text.</returns>
        public static string EscapeText(string value)
        {
            return SpecialChars.Replace(value, "\u200A$0")
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        /// <summary>
        /// Formats the text so that it is displayed as a <b>bold</b>.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <returns>The formatted text.</returns>
        public static string BoldText(string value) => "*" + value + "*";

        /// <summary>
        /// Formats the text so that it is displayed as a <i>italic</i> (oblique).
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <returns>The formatted text.</returns>
        public static string ItalicText(string value) => "_" + value + "_";

        /// <summary>
        /// Formats the text so that it is displayed as a <s>strikethough</s>.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <returns>The formatted text.</returns>
        public static string StrikeText(string value) => "~" + value + "~";

        /// <summary>
        /// Format a text.
        /// </summary>
        /// <param name="caption">The caption of text.</param>
        /// <param name="url">The url for caption, if present.</param>
        /// <returns></returns>
        public static string TextOrLink(string caption, string url)
        {
            // A null, empty or whitespace url returns only the escaped caption. The url itself is
            // never escaped.
            return string.IsNullOrWhiteSpace(url) ? EscapeText(caption) : $"<{url}|{EscapeText(caption)}>";
        }
    }
}
