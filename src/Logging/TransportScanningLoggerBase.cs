/*
 * Transport-level scanning logger base that marks every logged object as an email and writes a
 * one-line Information entry for each processed message; it stays abstract for its own subclasses.
 */
using Common;
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;
using BusinessRules.Scanning.AcceptedDomains;

namespace BusinessRules.Scanning.Logging
{
    public abstract class TransportScanningLoggerBase<TMessage, TScanResult, TScanContext> : ScanningLoggerBase<TMessage, TScanResult, TScanContext> 
        where TScanContext : class, IMessageScanContext<TMessage, TScanResult> 
        where TMessage : class, IMessage
    {
        protected TransportScanningLoggerBase(IComponentLogger<ScanningLoggerEvents> componentLogger, string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, IAcceptedDomainsProvider acceptedDomainsProvider)
            : base(componentLogger, handlerName, currentTimeProvider, csvFileDataLogger, messageProcessedRole, acceptedDomainsProvider)
        {
        }

        /// <summary>
        /// Runs last in WriteMessageProcessed, after the CSV write; the line starts with
        /// MessageProcessedRole, and the From and Subject values follow a tab instead of a space.
        /// </summary>
        protected override void WriteComponentLogger(ScanningLoggerMessage message)
        {
            // The entry is one line.
            ComponentLogger.Write(
                EventSeverity.Information,
                MessageProcessedRole +
                " MessageId: " + message.MessageId +
                " Verdict: " + message.Verdict +
                " Product verdict: " + message.ProductVerdict +
                " Action performed: " + message.ActionPerformed +
                " From:\t" + message.From +
                " To: " + message.To +
                " Subject:\t" + message.Subject +
                " InterceptorName: " + message.InterceptorName +
                " Sender Type: " + message.SenderType +
                ".");
        }

        protected override void SetScanningLoggerMessageProperties(ScanningLoggerMessage loggerMessage, TMessage message)
        {
            // Every message is typed Email here, since the hook ignores its message argument.
            loggerMessage.Type = ScanningObjectType.Email;
        }
    }
}
