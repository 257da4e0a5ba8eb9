/*
 * Tests KeywordsScanner over bodies held in a folder object store. Each case stores UTF-8 text as
 * a body part, scans the subject and the parts with regular-expression keywords, and checks the
 * verdict and matched texts for each keyword. The settings take a time for the whole scan first
 * and a per-keyword regex timeout second. The Timeout verdict comes from catastrophic patterns
 * over 5000 "a"s followed by "!", and the overall IsTimeout comes from a zero total time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Scanning.Keywords;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    /// <summary>
    /// Shares a collection with the pipeline tests: the keyword timeout override is process-wide.
    /// </summary>
    [Collection("Keywords")]
    public class KeywordsScannerTests : IDisposable
    {
        /// <summary>
        /// Thirty seconds for the scan and five per keyword, far above what these short texts need.
        /// </summary>
        private static readonly KeywordsScanSettings Settings = new KeywordsScanSettings(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(5));

        private readonly TempFolder _folder = new TempFolder();
        private readonly FolderObjectStore _objectStore;
        private readonly KeywordsScanner _scanner;

        public KeywordsScannerTests()
        {
            _objectStore = new FolderObjectStore(_folder.Path);
            _scanner = new KeywordsScanner(new EmailTextParser(), new KeywordsMatcher(), _objectStore, new CurrentTimeProvider(), new ComponentLogger(TextWriter.Null));
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void Scan_FindsKeywordsInTheSubjectAndInHtmlAndPlainBodies()
        {
            // The HTML part holds an entity. The result "R&D" for keyword "r&d" shows the HTML is
            // decoded, matching ignores case, and Detects keep the text as written.
            var message = new MessageToScan("Quarterly report", new[] { Store("<p>R&amp;D</p><p>Payment due</p>", EmailTextFormat.Html), Store("See the figures.", EmailTextFormat.PlainText) });

            // Results come back in keyword order, one per keyword. A keyword with no match is
            // Clean with no detects.
            var result = _scanner.Scan(message, new[] { "r&d", @"\bpayment\b", "quarterly", "figures", "absent" }, Settings);

            Assert.Equal(
                new[] { "r&d Detected R&D", @"\bpayment\b Detected Payment", "quarterly Detected Quarterly", "figures Detected figures", "absent Clean " },
                result.ResultsPerKeyword.Select(keyword => $"{keyword.Keyword} {keyword.Verdict} {string.Join(",", keyword.Detects)}"));
            Assert.False(result.IsTimeout);
        }

        [Fact]
        public void Scan_TurnsFailuresIntoVerdicts()
        {
            // Five thousand "a"s then "!" make ^(a+)+$ backtrack far past a 1 ms timeout.
            var longText = new string('a', 5000) + "!";
            var message = new MessageToScan("final invoice", new[] { Store(longText, EmailTextFormat.PlainText) });

            // "(" is not a valid pattern and gives Error, the nested quantifier times out, and
            // "invoic." matches the subject. A failing keyword does not set IsTimeout.
            var result = _scanner.Scan(message, new[] { "(", @"^(a+)+$", "invoic." }, new KeywordsScanSettings(TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(1)));

            Assert.Equal(
                new[] { KeywordsScanVerdict.Error, KeywordsScanVerdict.Timeout, KeywordsScanVerdict.Detected },
                result.ResultsPerKeyword.Select(keyword => keyword.Verdict));
            Assert.False(result.IsTimeout);

            // A zero total time sets IsTimeout, and the keyword is reported Clean even though
            // "final" is in the subject.
            var timedOut = _scanner.Scan(message, new[] { "final" }, new KeywordsScanSettings(TimeSpan.Zero, TimeSpan.FromSeconds(1)));

            Assert.True(timedOut.IsTimeout);
            Assert.Equal(KeywordsScanVerdict.Clean, timedOut.ResultsPerKeyword.Single().Verdict);
        }

        /// <summary>
        /// A null subject makes its block an Error, the catastrophic body a Timeout; the comment in
        /// the pattern keeps each case's regex, and its timeout, apart in the matcher's cache.
        /// </summary>
        [Theory]
        [InlineData("aaa", "Timeout", "Detected")]
        [InlineData(null, "Timeout", "Timeout")]
        [InlineData(null, "bbb", "Error")]
        public void Scan_GivesTheStrongestBlockVerdict(string subject, string body, string expected)
        {
            // Any body other than "Timeout" is scanned as plain text. "Timeout" is replaced by the
            // catastrophic text.
            var bodyText = body == "Timeout" ? new string('a', 5000) + "!" : body;
            var message = new MessageToScan(subject, new[] { Store(bodyText, EmailTextFormat.PlainText) });

            var result = _scanner.Scan(message, new[] { @"^(a+)+$(?#" + expected + ")" }, new KeywordsScanSettings(TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(1)));

            // From the rows, Detected outranks Timeout, which in turn outranks Error.
            Assert.Equal(Enum.Parse<KeywordsScanVerdict>(expected), result.ResultsPerKeyword.Single().Verdict);
        }

        [Fact]
        public void Scan_TakesThePerKeywordTimeoutFromTheSupportOverride()
        {
            var message = new MessageToScan("subject", new[] { Store(new string('a', 5000) + "!", EmailTextFormat.PlainText) });
            // The scan reads the override from this environment variable, and it makes the pattern
            // time out despite the five-minute settings. The finally clears it so other tests in
            // the Keywords collection see no override.
            Environment.SetEnvironmentVariable(SpecialBehaviourInfoProvider.KeywordTimeoutVariable, "1");
            try
            {
                var result = _scanner.Scan(message, new[] { @"(a|aa)+$" }, new KeywordsScanSettings(TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5)));

                Assert.Equal(KeywordsScanVerdict.Timeout, result.ResultsPerKeyword.Single().Verdict);
            }
            finally
            {
                Environment.SetEnvironmentVariable(SpecialBehaviourInfoProvider.KeywordTimeoutVariable, null);
            }
        }

        private BodyPart Store(string text, EmailTextFormat format)
        {
            // The body part refers to the stored object by id; the scanner reads the text back
            // through the same store.
            return new BodyPart(_objectStore.AddObject(Encoding.UTF8.GetBytes(text)), format);
        }
    }
}
