/*
 * Base for loggers that report a scanned message. WriteMessageProcessed builds a
 * ScanningLoggerMessage from the scan context and its arguments, lets the subclass set extra
 * fields, writes the product verdict as a MessageProcessed event, appends the row to the CSV log,
 * and finally has the subclass write its own component-log entry. Subclasses can change the action
 * and file name columns through GetActionPerformed and GetFileName.
 */
using System;
using BusinessRules.Scanning.AcceptedDomains;
using Common;
using Enterprise.Common;
using Enterprise.Common.Aop;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    public abstract class ScanningLoggerBase<TMessage, TScanResult, TScanContext> : IScanningLogger<TMessage, TScanResult, TScanContext> 
        where TMessage : class, IMessage where TScanContext : IMessageScanContext<TMessage, TScanResult> 
    {
        private readonly ICsvDataLogger<ScanningLoggerMessage> _csvFileDataLogger;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly string _handlerName;

        protected ScanningLoggerBase(IComponentLogger<ScanningLoggerEvents> componentLogger, [NotEmpty] string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedText, IAcceptedDomainsProvider acceptedDomainsProvider)
        {
            ComponentLogger = componentLogger;
            _handlerName = handlerName;
            _currentTimeProvider = currentTimeProvider;
            _csvFileDataLogger = csvFileDataLogger;
            _acceptedDomainsProvider = acceptedDomainsProvider;
            MessageProcessedRole = messageProcessedText;
        }

        public void WriteMessageProcessed(TScanContext scanningContext, DateTime? baseIssueDate, string originalVerdict, string originalDetectMethod = "", string scanningType = "", string overridedVerdict = null)
        {
            var message = CreateScanningLoggerMessage(scanningContext, baseIssueDate, originalVerdict, originalDetectMethod, scanningType, overridedVerdict);
            // The hook runs after every field is filled, so values it sets replace those from
            // CreateScanningLoggerMessage.
            SetScanningLoggerMessageProperties(message, scanningContext.Message);

            // This event is written before the CSV row and the subclass entry, so an exception
            // here stops both later writes.
            ComponentLogger.Write(message.ProductVerdict, ScanningLoggerEvents.MessageProcessed);
            WriteCsvLogger(message);
            WriteComponentLogger(message);
        }

        protected IComponentLogger<ScanningLoggerEvents> ComponentLogger { get; }
        /// <summary>
        /// Holds the messageProcessedText argument, which subclasses use as the prefix of their
        /// entries.
        /// </summary>
        protected string MessageProcessedRole { get; }

        protected abstract void WriteComponentLogger(ScanningLoggerMessage message);

        protected abstract void SetScanningLoggerMessageProperties( ScanningLoggerMessage loggerMessage, TMessage message );

        protected virtual string GetActionPerformed(TScanContext scanningContext)
        {
            return scanningContext.FilterAction.ToString();
        }

        protected virtual string GetFileName(TScanContext scanningContext)
        {
            // Empty by default, so the File name column stays blank unless a subclass supplies a
            // name.
            return string.Empty;
        }

        protected virtual ScanningLoggerMessage CreateScanningLoggerMessage(TScanContext scanningContext, DateTime? baseIssueDate, string originalVerdict, string originalDetectMethod, string scanningType, string overridedVerdict)
        {
            // Verdict keeps the original verdict while ProductVerdict takes the override when
            // given: original A with override B logs Verdict A and Product verdict B, and a null
            // override gives A in both; the sender type comes from the From address through the
            // accepted domains provider, and Keywords is not set here.
            return new ScanningLoggerMessage(scanningContext.Message)
            {
                ActionPerformed = GetActionPerformed(scanningContext),
                BaseIssueDate = baseIssueDate,
                ScanningTime = TimeFormattingUtils.FormatScanDurationForCsvLog(scanningContext.ScanningTime),
                Verdict = originalVerdict,
                VerdictName = scanningContext.VerdictName,
                ProductVerdict = overridedVerdict ?? originalVerdict,
                FileName = GetFileName(scanningContext),
                ProcessingUtcTime = TimeFormattingUtils.GetIncidentUtcTime(_currentTimeProvider),
                HandlerName = _handlerName,
                DetectMethod = originalDetectMethod,
                SenderType = _acceptedDomainsProvider.GetSenderType(scanningContext.Message.From).ToString(),
                ScanningType = scanningType
            };
        }

        private void WriteCsvLogger(ScanningLoggerMessage message)
        {
            _csvFileDataLogger.Write(message);
        }
    }
}
