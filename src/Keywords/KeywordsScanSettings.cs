/*
 * Time limits for a keyword scan: one budget for the whole message and one regex match timeout
 * applied to each text block.
 */
using System;

namespace BusinessRules.Scanning.Keywords
{
    public sealed class KeywordsScanSettings
    {
        public KeywordsScanSettings(TimeSpan totalTimeout, TimeSpan perKeywordTimeout)
        {
            TotalTimeout = totalTimeout;
            PerKeywordTimeout = perKeywordTimeout;
        }

        public TimeSpan TotalTimeout { get; }
        public TimeSpan PerKeywordTimeout { get; }
    }
}
