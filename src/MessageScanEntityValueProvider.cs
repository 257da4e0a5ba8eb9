/*
 * Exposes one scan context's fields as named entities for notifications. Each key maps to a lambda
 * over the context, so a value is read only when that entity is requested, not when the provider
 * is built.
 */
namespace BusinessRules.Scanning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Enterprise.Common.Collections;
    using Enterprise.Notifications;
    using Enterprise.Notifications.Providers;

    using InterceptorContext;

    public sealed class MessageScanEntityValueProvider<TMessage, TScanResult, TScanContext> : EntitiesProviderAggregatorWrapper
        where TMessage : class, IMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        /// <summary>
        /// Keys are the entity names that notifications look up; the values are supplied in the
        /// constructor.
        /// </summary>
        private const string Subject = "SUBJECT";

        private const string From = "FROM";

        private const string To = "TO";

        private const string Cc = "CC";

        private const string Received = "RECV_TIME";

        private const string Headers = "HEADERS";

        /// <summary>
        /// Resolves to the context's WasBackuped flag as an object.
        /// </summary>
        private const string BackupStatus = "BACKUP_STATUS";

        /// <summary>
        /// SUBJECT uses OriginalSubject rather than the message's current subject. HEADERS joins
        /// each header as "Name: Value" with Environment.NewLine between them, so two headers
        /// produce "A: 1" and "B: 2" on separate lines.
        /// </summary>
        public MessageScanEntityValueProvider(TScanContext scanContext)
            : base(new Dictionary<string, Func<object>>
            {
                { Subject, () => scanContext.OriginalSubject },
                { From, () => scanContext.Message.From },
                { To, () => scanContext.Message.To },
                { Cc, () => scanContext.Message.Cc },
                { Received, () => scanContext.Message.DeliveryTime },
                { Headers, () => scanContext.Message.OriginalHeaders.Select(header => header.Name + ": " + header.Value).JoinToString(Environment.NewLine) },
                { BackupStatus, () => scanContext.WasBackuped }
            })
        {
        }
    }
}
