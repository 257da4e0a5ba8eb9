/*
 * Holds the per-keyword results of one message scan, one entry per keyword in input order,
 * together with whether the total scan budget ran out, and formats both for logging.
 */
using Enterprise.Common.Collections;

namespace BusinessRules.Scanning.Keywords
{
    public sealed class KeywordsScanResult
    {
        public KeywordsScanResult(KeywordScanResult[] resultsPerKeyword, bool isTimeout)
        {
            ResultsPerKeyword = resultsPerKeyword;
            IsTimeout = isTimeout;
        }

        public KeywordScanResult[] ResultsPerKeyword { get; }
        public bool IsTimeout { get; }

        public override string ToString()
        {
            return $"{nameof(ResultsPerKeyword)}: {ResultsPerKeyword.JoinToString(", ")}, {nameof(IsTimeout)}: {IsTimeout}";
        }
    }
}
