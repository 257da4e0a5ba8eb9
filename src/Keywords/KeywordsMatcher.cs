/*
 * Finds every case-insensitive match of a keyword in a text, treating the keyword as a regular
 * expression pattern and reusing compiled regexes across calls and threads.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.Common.ExtensionAlgorithms;

namespace BusinessRules.Scanning.Keywords
{
    public sealed class KeywordsMatcher
    {
        /// <summary>
        /// Returns the matched substrings in order, with duplicates kept; a
        /// RegexMatchTimeoutException surfaces while ToArray enumerates the lazy match collection,
        /// so no partial array is returned, and an invalid pattern throws from the Regex
        /// constructor.
        /// </summary>
        public string[] GetMatches(string text, string keyword, TimeSpan matchTimeout)
        {
            return CreateRegex(keyword, matchTimeout).Matches(text)
                .Cast<Match>()
                .Select(match => match.Value)
                .ToArray();
        }

        private static Regex CreateRegex(string keyword, TimeSpan matchTimeout)
        {
            // Regexes are cached by keyword text and timeout, so a changed timeout builds a new one.
            return RegexCache.GetValue(
                Tuple.Create(keyword, matchTimeout), 
                () => new Regex(keyword, RegexOptions.Compiled | RegexOptions.IgnoreCase, matchTimeout));
        }

        private static readonly ConcurrentMemoizer<Tuple<string, TimeSpan>, Regex> RegexCache = new ConcurrentMemoizer<Tuple<string, TimeSpan>, Regex>();
    }
}
