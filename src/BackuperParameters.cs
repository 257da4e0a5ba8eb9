/*
 * Bundles the services the backup code needs into one immutable argument object: the server
 * environment, configuration, logging, object store, quarantine backup facade, metadata parser,
 * clock and accepted-domains provider. The constructor only stores what it receives, so a caller
 * that wants to hand out null must check for it itself.
 */
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning.AcceptedDomains;
using Common;

using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Configuration;
using Enterprise.ObjectStore;

namespace BusinessRules.Scanning
{
	public sealed class BackuperParameters
	{
		public BackuperParameters(
			IExchangeServerEnvironment serverEnvironment, 
			IConfigurationManager configurationManager, 
			IComponentLogger<BackupLogEventType> componentLogger, 
			IObjectStore objectStore, 
			IQuarantineBackupFacade quarantineBackupFacade, 
			ITypedMetadataParser typedMetadataParser, 
			ICurrentTimeProvider currentTimeProvider, 
			IAcceptedDomainsProvider acceptedDomainsProvider)
		{
			ServerEnvironment = serverEnvironment;
			ConfigurationManager = configurationManager;
			ComponentLogger = componentLogger;
			ObjectStore = objectStore;
			QuarantineBackupFacade = quarantineBackupFacade;
			TypedMetadataParser = typedMetadataParser;
			CurrentTimeProvider = currentTimeProvider;
			AcceptedDomainsProvider = acceptedDomainsProvider;
		}

		public IExchangeServerEnvironment ServerEnvironment { get; }

		public IConfigurationManager ConfigurationManager { get; }

		public IComponentLogger<BackupLogEventType> ComponentLogger { get; }

		public IObjectStore ObjectStore { get; }

		public IQuarantineBackupFacade QuarantineBackupFacade { get; }

		public ITypedMetadataParser TypedMetadataParser { get; }

		public Enterprise.Common.ICurrentTimeProvider CurrentTimeProvider { get; }

		/// <summary>
		/// This is the only property with a setter, so the accepted-domains provider can be
		/// replaced after construction while every other dependency stays fixed.
		/// </summary>
		public IAcceptedDomainsProvider AcceptedDomainsProvider { get; set; }
	}
}
