/*
 * Logs a processed message from its scan context, with the original verdict and optional detection
 * method, scanning type and replacement verdict.
 */
namespace BusinessRules.Scanning.Logging
{
    using System;

    using InterceptorContext;

    public interface IScanningLogger<TMessage, TScanResult, in TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        /// <summary>
        /// Only overridedVerdict defaults to null; the other optional strings default to empty.
        /// </summary>
        void WriteMessageProcessed(TScanContext scanningContext, DateTime? baseIssueDate, string originalVerdict, string originalDetectMethod = "", string scanningType = "", string overridedVerdict = null);
    }
}
