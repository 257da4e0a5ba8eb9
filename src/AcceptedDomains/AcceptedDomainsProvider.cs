/*
 * Decides whether an address is internal by matching its domain against accepted domains read from
 * Active Directory. The constructor builds a wildcard matcher once, then schedules ResetCache to
 * rebuild it periodically. Callers read whichever matcher was last published, concurrently with
 * those rebuilds. A stub installation skips the directory and uses one fixed domain.
 */
namespace BusinessRules.Scanning.AcceptedDomains
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Emailing;

    using Enterprise.Common.ActiveDirectory;
    using Enterprise.Common.Collections;
    using Enterprise.Common.Helpers;
    using Enterprise.Common.Localizing;
    using Enterprise.Common.Logging;
    using Enterprise.Common.Text;
    using Enterprise.Common.Threading;

    [Concurrent]
    public sealed class AcceptedDomainsProvider : IAcceptedDomainsProvider
    {
        private readonly IActiveDirectoryConfigurationPartitionResolver _activeDirectoryPathResolver;
        private readonly IDirectoryEntryFactory _directoryEntryFactory;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Volatile because the periodic job replaces the whole matcher while scanning threads read
        /// it; each rebuild publishes a new instance rather than mutating the shared one.
        /// </summary>
        private volatile WildcardSequenceMatcher _acceptedDomainsMatcher;

        public AcceptedDomainsProvider(
            IDirectoryEntryFactory directoryEntryFactory,
            IActiveDirectoryConfigurationPartitionResolver activeDirectoryPathResolver,
            IDelayedJobExecuter delayedJobExecuter,
            IComponentLogger logger,
            TimeSpan acceptedDomainsCacheResetInterval,
            IResourceProvider resourceProvider,
            bool isStubInstallation)
        {
            this._directoryEntryFactory = directoryEntryFactory;
            this._activeDirectoryPathResolver = activeDirectoryPathResolver;
            this._logger = logger;

            // A stub installation returns before any lookup or periodic job is set up, so its
            // matcher never changes.
            if (isStubInstallation)
            {
                this._acceptedDomainsMatcher = new WildcardSequenceMatcher("accepteddomain.kom".Yield());
                this.LogAcceptedDomains("accepteddomain.kom");
                return;
            }

            // Starts empty so readers still have a matcher when Active Directory is unavailable
            // and no reset is scheduled.
            this._acceptedDomainsMatcher = new WildcardSequenceMatcher();

            if (this._activeDirectoryPathResolver.IsActiveDirectoryAvailable)
            {
                // Runs once synchronously so domains are loaded before the constructor returns,
                // then again on each interval.
                this.ResetCache();
                delayedJobExecuter.StartPeriodicJob(acceptedDomainsCacheResetInterval, this.ResetCache);
            }
            else
            {
                this._logger.WriteError(resourceProvider.GetString_AcceptedDomains_ActiveDirectoryNotAvailable());
            }
        }

        public string GetFirstAcceptedDomainName()
        {
            // First throws if the matcher yields no exact strings.
            return this._acceptedDomainsMatcher.GetExactStrings().First();
        }

        public bool IsAddressInternal(string address)
        {
            return this._acceptedDomainsMatcher.IsMatched(address.GetDomain());
        }

        private void ResetCache()
        {
            // Queries the configuration partition for accepted-domain objects, drops external
            // relay entries, removes duplicate names, expands wildcard masks, then swaps in a new
            // matcher.
            using (IDirectoryEntry configurationEntry = this._directoryEntryFactory.CreateDirectoryEntry(
                this._activeDirectoryPathResolver.ConfigurationPartition.ToLdapPath()))
            {
                var acceptedDomains = configurationEntry.Find(
                    "(objectClass=msExchAcceptedDomain)",
                    "msExchAcceptedDomainName",
                    "msExchAcceptedDomainFlags")
                    .Items
                    .Where(
                    item =>
                    {
                        var flags = item["msExchAcceptedDomainFlags"].Single();

                        return !IsExternalRelayDomain(flags);
                    })
                    .Select(item => item["msExchAcceptedDomainName"].Single().GetString())
                    .Distinct()
                    .SelectMany(GetDomainWithSubDomainsIfRequired)
                    .ToArray();

                this._acceptedDomainsMatcher = new WildcardSequenceMatcher(acceptedDomains);

                this.LogAcceptedDomains(acceptedDomains);
            }
        }

        /// <summary>
        /// For "*.example.org" this yields "*.example.org" and then "example.org", so the parent
        /// domain is accepted too; a name without the "*." prefix is yielded once.
        /// </summary>
        private static IEnumerable<string> GetDomainWithSubDomainsIfRequired(string domainMask)
        {
            yield return domainMask;

            if (domainMask.StartsWith("*."))
            {
                yield return domainMask.Remove(0, 2);
            }
        }

        private static bool IsExternalRelayDomain(AdPropertyValue flags)
        {
            // Tests only the lowest bit: flags 3 gives 3 & 1 = 1 (relay, skipped), flags 2 gives 0
            // (kept).
            return (flags.GetInteger() & 1) == 1;
        }

        private void LogAcceptedDomains(params string[] acceptedDomains)
        {
            this._logger.WriteInformation("Accepted domains: " + String.Join(", ", acceptedDomains));
        }
    }
}
