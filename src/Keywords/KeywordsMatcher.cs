using System;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.Common.ExtensionAlgorithms;

namespace BusinessRules.Scanning.Keywords
{
    /// <summary>
    /// Treats each keyword as a case-insensitive regular expression; an invalid pattern throws when
    /// it is built.
    /// </summary>
    public sealed class KeywordsMatcher
    {
        public string[] GetMatches(string text, string keyword, TimeSpan matchTimeout)
        {
            return CreateRegex(keyword, matchTimeout).Matches(text)
                .Cast<Match>()
                .Select(match => match.Value)
                .ToArray();
        }

        private static Regex CreateRegex(string keyword, TimeSpan matchTimeout)
        {
            // Regexes are cached by keyword text only, so the timeout of the first call for a
            // keyword stays in effect for all later calls.
            return RegexCache.GetValue(
                keyword, 
                () => new Regex(keyword, RegexOptions.Compiled | RegexOptions.IgnoreCase, matchTimeout));
        }

        private static readonly ConcurrentMemoizer<string, Regex> RegexCache = new ConcurrentMemoizer<string, Regex>();
    }
}
