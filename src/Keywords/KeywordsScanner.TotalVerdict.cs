using System.Linq;

namespace BusinessRules.Scanning.Keywords
{
    public sealed partial class KeywordsScanner
    {
        /// <summary>
        /// Detected if any block is Detected; else Timeout if any is Timeout; else Error if any is
        /// Error; else Clean, also when no block was scanned because the total timer ran out.
        /// </summary>
        private static KeywordsScanVerdict CalculateTotalVerdict(KeywordsScanVerdict[] blockVerdicts)
        {
            foreach (var verdict in new[] { KeywordsScanVerdict.Detected, KeywordsScanVerdict.Timeout, KeywordsScanVerdict.Error })
            {
                if (blockVerdicts.Contains(verdict))
                {
                    return verdict;
                }
            }

            return KeywordsScanVerdict.Clean;
        }
    }
}
