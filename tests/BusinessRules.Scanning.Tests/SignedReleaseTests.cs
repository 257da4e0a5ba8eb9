using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Common.Helpers;
using Configuration.SecurityForExchange.Backup;
using Configuration.SecurityForExchange.ExchangeServer;
using Enterprise.Common.Logging;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class SignedReleaseTests
    {
        private const string ReplayVariable = "EXCHANGE_REPLAY_DIRECTORY";
        private static readonly RSA Rsa = RSA.Create(2048);
        private static readonly byte[] PrivateKey = Rsa.ExportRSAPrivateKey();
        private static readonly byte[] PublicKey = Rsa.ExportRSAPublicKey();
        private readonly FixedTime _time = new FixedTime();
        private readonly StringWriter _log = new StringWriter();

        /// <summary>
        /// One object serves all three subsets: the private key, a single public key entry for
        /// srv-1, and the server id stamped into signatures.
        /// </summary>
        private sealed class Keys : IBackupReleaseAsIsPrivateKeySubset, IBackupReleaseAsIsPublicKeyListSubset, IServerProductInstallation3
        {
            public byte[] Key => PrivateKey;
            public IEnumerable<BackupReleaseAsIsPublicKey> Items => new[] { new BackupReleaseAsIsPublicKey { ServerId = "srv-1", Key = PublicKey } };
            public string ServerIdentifier { get; set; } = "srv-1";
        }

        /// <summary>
        /// The server id picks which id is signed in; only srv-1 has a public key, so any other id
        /// fails validation.
        /// </summary>
        private ReleaseAsIsAdditionalHeaders Sign(string serverId = "srv-1")
        {
            var keys = new Keys { ServerIdentifier = serverId };
            var generator = new SignatureHeadersGenerator(new RsaSignatureManager(), _time, new ComponentLogger(_log)) { PrivateKeySubset = keys, ServerProductInstallation = keys };
            return generator.GenerateHeaders("a@x.com", "b@y.com, c@y.com", "Released");
        }

        private SignatureHeadersValidator Validator()
        {
            // A signature stays valid for one hour of FixedTime after it is made.
            return new SignatureHeadersValidator(new RsaSignatureManager(), TimeSpan.FromHours(1), _time, new ComponentLogger(_log)) { PublicKeyListSubset = new Keys() };
        }

        private static void WithReplayDirectory(string path, Action action)
        {
            // The old value is restored in finally, so a failing assertion inside the action does
            // not leave the variable set for later tests.
            var old = Environment.GetEnvironmentVariable(ReplayVariable);
            try
            {
                Environment.SetEnvironmentVariable(ReplayVariable, path);
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(ReplayVariable, old);
            }
        }

        [Fact]
        public void SignedMessageWrittenToReplayDirectory_IsSkippedByTheFilter()
        {
            using (var temp = new TempFolder())
            using (var eml = new MemoryStream(Encoding.ASCII.GetBytes("From: a@x.com\r\nTo: C@y.com, b@y.com\r\nSubject: Released\r\nMessage-ID: <old@x.com>\r\n\r\nHello\r\n")))
            {
                var sender = new ReplayDirectoryBasedEmailSender(new ReplayDirectoryProvider(TimeSpan.FromHours(1), _time, new ComponentLogger(_log)), new MimeCopier());
                // The sender reads the variable while it is set; afterwards the file is already in
                // the temp folder.
                WithReplayDirectory(temp.Path, () => sender.Send(eml, "a@x.com", new[] { "b@y.com", "c@y.com" }, Sign().GetAllHeaders()));

                var item = TransportMailItem.Load(Directory.GetFiles(temp.Path).Single());
                // The injected headers and the three signature headers come first in this order,
                // ahead of the original From.
                Assert.Equal(
                    "X-Sender,X-Receiver,X-Receiver,X-EndOfInjectedXHeaders,message-id,X-KSE-SignatureGenerationTimeStamp,X-KSE-SignatureGenerationServerId,X-KSE-Signature,From",
                    string.Join(",", item.OriginalHeaders.Take(9).Select(header => header.Name)));
                Assert.True(Validator().IsValid(item));

                var events = new StringWriter();
                var csv = temp.File("filter.csv");
                var filter = new HeaderWithSignatureBasedFilter<TransportMailItem>(
                    Validator(), "X-Status", new ComponentLogger<MessageFilterEvents>(events),
                    new GeneralFilterLogger<TransportMailItem>(_time, new CsvDataLogger<ScanningLoggerMessage>(csv), new ComponentLogger(events)));
                var context = new MessageContext<TransportMailItem>(Guid.NewGuid(), item);
                Assert.True(filter.CanHandle(context));
                filter.Handle(context);

                // The CSV row and both event lines come from the general filter logger and the
                // component logger sharing one events writer.
                Assert.Contains(",Skipped,", File.ReadAllText(csv));
                Assert.Contains("Information HeaderWithSignatureSkipped", events.ToString());
                Assert.Contains("Message skipped by filter BusinessRules.Scanning.HeaderWithSignatureBasedFilter", events.ToString());
                var status = Assert.Single(item.NewHeaders);
                Assert.Equal("X-Status: Skipped: message with a valid signature", status.Name + ": " + status.Value);
            }
        }

        /// <summary>
        /// The "none" case passes at 59 minutes, inside the one-hour window. It fails at 61
        /// minutes, when the subject changes, with srv-9 having no public key, or when a second
        /// signature header is appended.
        /// </summary>
        [Theory]
        [InlineData("none", true)]
        [InlineData("subject changed", false)]
        [InlineData("expired", false)]
        [InlineData("unknown server", false)]
        [InlineData("signature twice", false)]
        public void SignatureCheck_RejectsTamperedStaleUnknownOrRepeated(string fault, bool expected)
        {
            var headers = Sign(fault == "unknown server" ? "srv-9" : "srv-1");
            var item = new TransportMailItem
            {
                From = "a@x.com",
                To = "c@y.com, B@y.com",
                Subject = fault == "subject changed" ? "Released!" : "Released",
                OriginalHeaders = headers.GetAllHeaders().Concat(fault == "signature twice" ? new[] { headers.Signature } : new MessageHeader[0]).ToArray()
            };
            // xUnit builds a new class instance per test, so _time starts from the same instant in
            // every row.
            _time.Now += TimeSpan.FromMinutes(fault == "expired" ? 61 : 59);

            Assert.Equal(expected, Validator().IsValid(item));
        }

        [Fact]
        public void ReplayDirectory_MustBeSetAndExist_AndIsCachedForThePeriod()
        {
            using (var temp = new TempFolder())
            {
                var provider = new ReplayDirectoryProvider(TimeSpan.FromHours(1), _time, new ComponentLogger(_log));
                // A null variable throws. A path that was never created throws
                // DirectoryNotFoundException.
                WithReplayDirectory(null, () => Assert.Throws<ReplyDirectoryNotConfiguredException>(() => provider.ReplayDirectory));
                WithReplayDirectory(temp.File("missing"), () => Assert.Throws<DirectoryNotFoundException>(() => provider.ReplayDirectory));
                WithReplayDirectory(temp.Path, () => Assert.Equal(temp.Path, provider.ReplayDirectory));
                // After one successful read the path is cached, so an unset variable still returns
                // it. After one more hour the cache lapses and the unset variable throws again.
                WithReplayDirectory(null, () => Assert.Equal(temp.Path, provider.ReplayDirectory));
                _time.Now += TimeSpan.FromHours(1);
                WithReplayDirectory(null, () => Assert.Throws<ReplyDirectoryNotConfiguredException>(() => provider.ReplayDirectory));
            }
        }

        [Fact]
        public void MimeCopier_PutsNewHeadersFirst_DropsReplacedFoldedLines_FoldsLongValues_KeepsBody()
        {
            var nl = Environment.NewLine;
            // These bytes come after the blank line and are not ASCII text; they must pass through
            // byte for byte.
            var body = new byte[] { 0x80, 0xE9, 0xFF, 13, 10 };
            var source = new MemoryStream(Encoding.ASCII.GetBytes("Subject: old\r\n\tfolded\r\nX-Keep: 1\r\n 2\r\nX-Maxed: 3\r\n\tz\r\n\r\n").Concat(body).ToArray());
            var destination = new MemoryStream();
            // Trace: the 256-character X-Long value is cut into pieces of 127, 127 and 2
            // characters, each continuation starting with a tab. The 249-character X-Max value
            // stays on one line.
            var a = new string('a', 127);

            new MimeCopier().CopyMimeWithHeadersProcessing(source, destination, new[]
            {
                new MessageHeader("Subject", "new"),
                new MessageHeader("X-Long", a + a + "bb"),
                new MessageHeader("X-Max", new string('m', 249))
            });

            // New headers come first. The old Subject and its folded line are dropped. X-Maxed
            // stays even though X-Max is new, so replacement matches whole names. Source lines end
            // in CRLF but output uses Environment.NewLine.
            var expected = "Subject: new" + nl + "X-Long: " + a + nl + "\t" + a + nl + "\tbb" + nl
                + "X-Max: " + new string('m', 249) + nl + "X-Keep: 1" + nl + " 2" + nl + "X-Maxed: 3" + nl + "\tz" + nl + nl;
            Assert.Equal(Encoding.ASCII.GetBytes(expected).Concat(body).ToArray(), destination.ToArray());
        }
    }
}
