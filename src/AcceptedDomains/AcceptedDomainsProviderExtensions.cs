/*
 * Maps a sender address to a quarantine backup sender type, giving Internal when the provider
 * accepts the sender's domain and External otherwise.
 */
namespace BusinessRules.Scanning.AcceptedDomains
{
    using QuarantineBackupMetadata = BackupServices.ClientFacade.QuarantineBackupMetadata;

    public static class AcceptedDomainsProviderExtensions
    {
        public static QuarantineBackupMetadata.SenderType GetSenderType(this IAcceptedDomainsProvider domainsProvider, string mailSender)
        {
            return domainsProvider.IsAddressInternal(mailSender)
                ? QuarantineBackupMetadata.SenderType.Internal
                : QuarantineBackupMetadata.SenderType.External;
        }
    }
}
