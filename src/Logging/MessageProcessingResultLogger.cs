/*
 * Writes one log line per processed message. It formats the action, subject, sender and all
 * recipient addresses, and tags the line with the event that matches the action.
 */
using System.Collections.Generic;
using Enterprise.Common.Logging;
using InterceptorContext;
using InterceptorContext.Containers;

namespace BusinessRules.Scanning.Logging
{
    public sealed class MessageProcessingResultLogger : IMessageProcessingResultLogger
    {
        private readonly IComponentLogger<MessageHandlerLoggerEvents> _logger;
        /// <summary>
        /// Composite format with placeholders {0} for the action, {1} for the subject, {2} for the
        /// sender and {3} for the recipients. An index above 3 makes string.Format throw
        /// FormatException.
        /// </summary>
        private readonly string _actionMessageFormat;
        /// <summary>
        /// Per-instance map covering only Pass, Block and Delete.
        /// </summary>
        private readonly Dictionary<FilterAction, MessageHandlerLoggerEvents> _loggerEvents =
            new Dictionary<FilterAction, MessageHandlerLoggerEvents>
            {
                {FilterAction.Pass, MessageHandlerLoggerEvents.PassActionApplied},
                {FilterAction.Block, MessageHandlerLoggerEvents.BlockActionApplied},
                {FilterAction.Delete, MessageHandlerLoggerEvents.DeleteActionApplied}
            };

        public MessageProcessingResultLogger(
            IComponentLogger<MessageHandlerLoggerEvents> logger,
            string actionMessageFormat)
        {
            _logger = logger;
            _actionMessageFormat = actionMessageFormat;
        }

        public void LogMessageProcessingResult(IMessage message, FilterAction resultFilterAction)
        {
            var logMessage = string.Format(
                _actionMessageFormat,
                resultFilterAction,
                message.Subject,
                message.From,
                message.AllRecipientEmailAddresses);
            // Any other action throws KeyNotFoundException here, after the text has already been
            // formatted.
            _logger.Write(logMessage, _loggerEvents[resultFilterAction]);
        }
    }
}
