namespace BusinessRules.Scanning
{
    using Enterprise.Notifications;
    using Enterprise.Notifications.Providers;

    using InterceptorContext;

    public sealed class MessageScanEntityValueProvider<TMessage, TScanResult, TScanContext> : EntitiesProviderAggregatorWrapper
        where TMessage : class, IMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        /// <summary>
        /// These keys name message fields in notification templates; renaming any value changes
        /// which template placeholder it fills.
        /// </summary>
        private const string Subject = "SUBJECT";

        private const string From = "FROM";

        private const string To = "TO";

        private const string Cc = "CC";

        private const string Received = "RECV_TIME";

        /// <summary>
        /// HEADERS and BACKUP_STATUS are looked up in templates by these exact strings.
        /// </summary>
        private const string Headers = "HEADERS";

        private const string BackupStatus = "BACKUP_STATUS";
    }
}
