// Stands in for the interceptor context assembly of the product's Exchange agents: the message
// interfaces, processing results and events that the scanning rules work with.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Kashell;
using Enterprise.Common.Mailing;

namespace InterceptorContext
{
    public enum InterceptorType
    {
        Transport,
        Vsapi
    }

    public enum MessagePartType
    {
        Body,
        Attachment
    }

    public enum FilterAction
    {
        Pass,
        Block,
        Delete
    }

    public enum InterceptorEvents
    {
        MessageInformation
    }

    public enum MessageProcessorEvents
    {
        ProcessingIsStarting,
        Finished,
        FinishedWithError
    }

    public enum InterceptorStatus
    {
        [Description("Skipped: all recipients are in the white list")]
        WhiteList,

        [Description("Skipped: fallback object")]
        FallbackObject,

        [Description("Skipped: message with a valid signature")]
        MessageWithSignatureDetected
    }

    public interface IMessage
    {
        string Subject { get; }
        string From { get; }
        string To { get; }
        string Cc { get; }
        string MessageId { get; }
        long Size { get; }
        DateTime SubmitTime { get; }
        DateTime DeliveryTime { get; }
        InterceptorType InterceptorType { get; }
        string Path { get; }
        string AllRecipientEmailAddresses { get; }
        MessageHeader[] OriginalHeaders { get; }

        /// <summary>
        /// Headers to be added to the message when it leaves the interceptor.
        /// </summary>
        MessageHeader[] NewHeaders { get; set; }
    }

    public interface ITransportMessage : IMessage
    {
        int GetScl();

        void SetScl(int scl);
    }

    public interface IVsapiMessage : IMessage
    {
        MessagePartType PartType { get; }
    }

    public static class MessageExtensions
    {
        public static void AddHeaders(this IMessage message, params MessageHeader[] headers)
        {
            message.NewHeaders = (message.NewHeaders ?? new MessageHeader[0]).Concat(headers).ToArray();
        }

        public static IList<string> GetAllRecipientEmailAddresses(this IMessage message)
        {
            return message.AllRecipientEmailAddresses.GetEmails().ToList();
        }
    }

    /// <summary>
    /// The id under which the interceptor hands in objects that it could not store.
    /// </summary>
    public static class FallbackStoreObject
    {
        public static readonly Guid Id = new Guid("5a0c3e0e-7b1d-4c61-9f43-2f1e8d6b7a10");
    }

    public sealed class ProcessResult
    {
        public static readonly ProcessResult Default = new ProcessResult(default(KashellResult), FilterAction.Pass, string.Empty);

        /// <summary>
        /// Processing failed: the message passes and the result is erroneous.
        /// </summary>
        public static readonly ProcessResult Failed = new ProcessResult(new KashellResult(KashellResult.ProcessingFailed), FilterAction.Pass, string.Empty);

        public ProcessResult(KashellResult kashellResult, FilterAction action, string verdictName)
        {
            KashellResult = kashellResult;
            Action = action;
            VerdictName = verdictName;
        }

        public KashellResult KashellResult { get; }
        public FilterAction Action { get; }
        public string VerdictName { get; }
    }

    public sealed class MessageContext<TMessage>
    {
        public MessageContext(Guid contentId, TMessage message)
        {
            ContentId = contentId;
            Message = message;
        }

        public Guid ContentId { get; }
        public TMessage Message { get; }
    }

    public interface IMessageProcessor<TMessage>
    {
        ProcessResult Process(MessageContext<TMessage> context);
    }
}

namespace InterceptorContext.Containers
{
    public interface IMessageProcessingResultLogger
    {
        void LogMessageProcessingResult(IMessage message, FilterAction resultFilterAction);
    }
}
