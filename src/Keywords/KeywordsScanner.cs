/*
 * Scans a message's subject and body parts for regular-expression keywords under a total time
 * budget. Scan first builds the text blocks: the subject, then each body part read from the object
 * store as UTF-8 and turned into plain text by EmailTextParser according to its content type. Each
 * keyword is matched against the blocks in order, giving one KeywordScanResult per keyword, and
 * the final result records whether the shared CountdownTimer had elapsed.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;

namespace BusinessRules.Scanning.Keywords
{
    public sealed partial class KeywordsScanner : IKeywordsScanner
    {
        private readonly EmailTextParser _emailTextParser;
        private readonly KeywordsMatcher _keywordsMatcher;
        private readonly IObjectStore _objectStore;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly IComponentLogger _logger;

        public KeywordsScanner(EmailTextParser emailTextParser, KeywordsMatcher keywordsMatcher, IObjectStore objectStore, ICurrentTimeProvider currentTimeProvider, IComponentLogger logger)
        {
            _emailTextParser = emailTextParser;
            _keywordsMatcher = keywordsMatcher;
            _objectStore = objectStore;
            _currentTimeProvider = currentTimeProvider;
            _logger = logger;
        }

        public KeywordsScanResult Scan(MessageToScan message, string[] keywords, KeywordsScanSettings settings)
        {
            _logger.WriteVerbose($"Message {message.Subject} scan by keywords started at {_currentTimeProvider.GetCurrentUtcTime()}.");
            var totalScanningTimer = new CountdownTimer(settings.TotalTimeout);
            // All body parts are read and parsed once here, after the timer is created and before
            // any keyword is matched; every keyword then reuses the same blocks.
            var textBlocks = message.Subject.Yield().Concat(message.BodyParts.Select(ExtractBodyPartText)).ToArray();
            var results = keywords.Select(keyword => Scan(textBlocks, keyword, settings, totalScanningTimer)).ToArray();
            // IsTimeout reflects the timer after all keywords, so it can be true even when every
            // block got a verdict, if the budget ran out after the last match.
            var result = new KeywordsScanResult(results, totalScanningTimer.IsElapsed);
            _logger.WriteVerbose($"Message {message.Subject} scan by keywords finished at {_currentTimeProvider.GetCurrentUtcTime()}. " + $"Result: {result}.");

            return result;
        }

        private string ExtractBodyPartText(BodyPart bodyPart)
        {
            using (var objectStoreStream = _objectStore.OpenObject(bodyPart.ObjectStoredMailBodyId))
            {
                var bodyPartText = objectStoreStream.Stream.ConvertToString(System.Text.Encoding.UTF8, true);
                _logger.WriteVerbose($"Original BodyPart text: {bodyPartText}.");
                var bodyPartParsedText = _emailTextParser.Parse(bodyPartText, bodyPart.ContentType);
                _logger.WriteVerbose($"Parsed BodyPart text: {bodyPartParsedText}.");
                return bodyPartParsedText;
            }
        }

        private KeywordScanResult Scan(string[] textBlocks, string keyword, KeywordsScanSettings settings, CountdownTimer totalScanningTimer)
        {
            var allDetects = new List<string>();
            var scanVerdicts = new List<KeywordsScanVerdict>();
            // When SpecialBehaviourInfoProvider reports an override, its timeout replaces the
            // configured one for every block of this keyword.
            var perWordTimeout = SpecialBehaviourInfoProvider.IsKeywordTimeoutOverriden() ? SpecialBehaviourInfoProvider.KeywordTimeout() : settings.PerKeywordTimeout;
            
            foreach (string textBlock in textBlocks)
            {
                // Once the total budget is spent, the remaining blocks of this keyword get no
                // verdict, and each later keyword sees the elapsed timer before its first block,
                // so its verdict list stays empty.
                if (totalScanningTimer.IsElapsed)
                {
                    break;
                }
                
                // A match timeout gives Timeout and any other handled exception, such as an
                // invalid pattern, gives Error; because GetMatches throws before returning, a
                // failed block adds nothing to allDetects.
                var scanVerdict = ExceptionHandling.CriticalExceptionSafeHandle(() =>
                {
                    var matches = _keywordsMatcher.GetMatches(textBlock, keyword, perWordTimeout);
                    allDetects.AddRange(matches);
                    return matches.Any() ? KeywordsScanVerdict.Detected : KeywordsScanVerdict.Clean;
                },
                    ex => ex is System.Text.RegularExpressions.RegexMatchTimeoutException ? KeywordsScanVerdict.Timeout : KeywordsScanVerdict.Error);                

                scanVerdicts.Add(scanVerdict);
            }

            return new KeywordScanResult(keyword, CalculateTotalVerdict(scanVerdicts.ToArray()), allDetects.ToArray());
        }
    }
}
