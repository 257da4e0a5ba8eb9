/*
 * Immutable outcome of matching one keyword against a message: the keyword, its combined verdict
 * and every matched substring, with a ToString used in scan logs.
 */
using Enterprise.Common.Collections;

namespace BusinessRules.Scanning.Keywords
{
    public sealed class KeywordScanResult
    {
        public KeywordScanResult(string keyword, KeywordsScanVerdict verdict, string[] detects = null)
        {
            Keyword = keyword;
            Verdict = verdict;
            // A null detects argument becomes an empty array, so Detects is never null for callers
            // or for ToString.
            Detects = detects ?? new string[0];
        }

        public string Keyword { get; }
        public KeywordsScanVerdict Verdict { get; }
        public string[] Detects { get; }

        public override string ToString()
        {
            return $"{nameof(Keyword)}: {Keyword}, {nameof(Verdict)}: {Verdict}, {nameof(Detects)}: {Detects.JoinToString(", ")}";
        }
    }
}
