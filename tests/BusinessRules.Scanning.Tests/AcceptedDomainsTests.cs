/*
 * Tests the accepted-domains provider against an LDIF file in a temporary folder. Each test writes
 * directory entries, builds a provider that rereads them every 100 ms through a real
 * DelayedJobExecuter, and checks which addresses count as internal, the first domain name and the
 * log. Refreshes run on a timer thread, so checks after a rewrite poll with WaitFor instead of
 * asserting at once. Log() reads the shared writer under a lock on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning.AcceptedDomains;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class AcceptedDomainsTests : IDisposable
    {
        private const string Partition = "CN=Configuration,DC=corp,DC=com";
        private readonly TempFolder _temp = new TempFolder();
        /// <summary>
        /// Every provider a test creates writes here, so Log() holds the output of all of them,
        /// including failures from refresh jobs.
        /// </summary>
        private readonly StringWriter _log = new StringWriter();

        public void Dispose()
        {
            _temp.Dispose();
        }

        private static string Entry(string name, string flags)
        {
            // Ends each record with a blank line so records can be concatenated. A null flags
            // value leaves out the flags attribute, and the second test relies on that to make a
            // refresh fail.
            return "dn: CN=" + name + ",CN=Accepted Domains," + Partition + "\nobjectClass: msExchAcceptedDomain\nmsExchAcceptedDomainName: "
                + name + (flags == null ? "" : "\nmsExchAcceptedDomainFlags: " + flags) + "\n\n";
        }

        // Replaced whole by a rename, so a refresh never reads a half-written file.
        private void Write(params string[] entries)
        {
            File.WriteAllText(_temp.File("new"), string.Concat(entries));
            // The overwrite flag true lets the move replace the previous ad.ldif.
            File.Move(_temp.File("new"), _temp.File("ad.ldif"), true);
        }

        private AcceptedDomainsProvider Create()
        {
            var directory = new LdifDirectory(_temp.File("ad.ldif"), Partition);
            var logger = new ComponentLogger(_log);
            // Each call opens a new provider on the current ad.ldif with a 100 ms refresh period.
            // The last argument is false here; the stub test passes true.
            return new AcceptedDomainsProvider(directory, directory, new DelayedJobExecuter(logger), logger,
                TimeSpan.FromMilliseconds(100), new ResourceProvider(), false);
        }

        private string Log()
        {
            lock (_log)
            {
                return _log.ToString();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to five seconds, then asserts the condition once more, so a
            // refresh slower than that fails the test instead of hanging it.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        [Fact]
        public void Provider_AnswersFromTheDirectoryAndFollowsItsChanges()
        {
            // corp.com and *.branch.org have flags 0 and relay.net has flags 1. The asserts below
            // show flag 1 is not internal, and that the wildcard matches both a subdomain and the
            // bare branch.org.
            Write(Entry("corp.com", "0"), Entry("*.branch.org", "0"), Entry("relay.net", "1"));
            var provider = Create();

            foreach (var address in new[] { "a@corp.com", "x@mail.branch.org", "y@branch.org" })
            {
                Assert.True(provider.IsAddressInternal(address), address);
            }

            Assert.False(provider.IsAddressInternal("z@relay.net"));
            Assert.False(provider.IsAddressInternal("w@other.com"));
            Assert.Equal("corp.com", provider.GetFirstAcceptedDomainName());
            Assert.Equal(SenderType.Internal, provider.GetSenderType("a@corp.com"));
            Assert.Equal(SenderType.External, provider.GetSenderType("w@other.com"));
            // The logged list shows the wildcard entry also adds its bare domain, branch.org,
            // after it.
            Assert.Contains("Accepted domains: corp.com, *.branch.org, branch.org", Log());

            // The new file drops corp.com: after a refresh other.com is internal and corp.com no
            // longer is, so a refresh replaces the set instead of adding to it.
            Write(Entry("other.com", "0"));
            WaitFor(() => provider.IsAddressInternal("w@other.com"));
            Assert.False(provider.IsAddressInternal("a@corp.com"));
            Assert.Equal("other.com", provider.GetFirstAcceptedDomainName());
        }

        [Fact]
        public void Provider_WithoutADirectoryOrWithABadEntry_KeepsGoing()
        {
            // No ad.ldif exists yet, so the provider starts with no domains, logs the
            // not-available text and throws InvalidOperationException when asked for a first
            // domain.
            var unavailable = Create();
            Assert.False(unavailable.IsAddressInternal("a@corp.com"));
            Assert.Contains(new ResourceProvider().GetString_AcceptedDomains_ActiveDirectoryNotAvailable(), Log());
            Assert.Throws<InvalidOperationException>(() => unavailable.GetFirstAcceptedDomainName());

            Write(Entry("corp.com", "0"));
            var provider = Create();
            // The record without flags makes the refresh job throw, and DelayedJobExecuter logs
            // it. The provider keeps the previous set, so corp.com stays internal and other.com
            // stays external.
            Write(Entry("corp.com", "0"), Entry("other.com", null));
            WaitFor(() => Log().Contains("Delayed job failed"));
            Assert.True(provider.IsAddressInternal("a@corp.com"));
            Assert.False(provider.IsAddressInternal("w@other.com"));
        }

        [Fact]
        public void StubInstallation_KnowsOnlyItsFixedDomain()
        {
            // With the last argument true, the provider needs no directory, executer or resources
            // and accepts only accepteddomain.kom.
            var provider = new AcceptedDomainsProvider(null, null, null, new ComponentLogger(_log), TimeSpan.Zero, null, true);
            Assert.True(provider.IsAddressInternal("x@accepteddomain.kom"));
            Assert.False(provider.IsAddressInternal("a@corp.com"));
        }
    }
}
