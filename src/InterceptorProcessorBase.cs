/*
 * Shared processing path for interceptor messages. Internal messages get the default result at
 * once. For every other message, the execution context is taken from a debug header, the message
 * is published for logging, and the message is handed to the injected processor inside a new
 * MessageContext. The action of the result is logged before the result is returned.
 */
using System;
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext.Containers;
using InterceptorContext;

namespace BusinessRules.Scanning
{
	public abstract class InterceptorProcessorBase<TMessage, TMessageInterface> where TMessage : TMessageInterface where TMessageInterface : IMessage
	{
		private readonly IExecutionContextSetter _executionContextSetter;

		private readonly IReactiveEventPublisher<InterceptorEvents> _logger;
		private readonly IMessageProcessor<TMessageInterface> _processor;
		private readonly IMessageProcessingResultLogger _messageProcessingResultLogger;

		protected InterceptorProcessorBase(
			IExecutionContextSetter executionContextSetter,
			IReactiveEventPublisher<InterceptorEvents> logger,
			IMessageProcessor<TMessageInterface> processor,
			IMessageProcessingResultLogger messageProcessingResultLogger)
		{
			_executionContextSetter = executionContextSetter;
			_logger = logger;
			_processor = processor;
			_messageProcessingResultLogger = messageProcessingResultLogger;
		}

		protected ProcessResult ProcessCore(Guid contentId, TMessage message)
		{
			// Internal messages are not set up, not published and not processed.
			if (IsInternalMessage(message))
			{
				return ProcessResult.Default;
			}

			SetExecutionContext(message);
			_logger.Publish(InterceptorEvents.MessageInformation, message);
			var processResult = _processor.Process(new MessageContext<TMessageInterface>(contentId, message));
			_messageProcessingResultLogger.LogMessageProcessingResult(message, processResult.Action);
			return processResult;
		}

		private static bool IsInternalMessage(IMessage message)
		{
			// && binds tighter than ||, so a message is internal if its recipients are system
			// addresses, or if its sender is a system address and it has no recipients.
			return message.AllRecipientEmailAddresses.IsSystemAddress() || message.From.IsSystemAddress() && message.AllRecipientEmailAddresses.IsNullOrWhiteSpace();
		}

		private void SetExecutionContext(IMessage transportMessage)
		{
			// The header name is matched case-insensitively; when several such headers exist, only
			// the first one's value is used.
			var executionContextHeaders = transportMessage.OriginalHeaders.Where(header => header.Name.EqualsIgnoreCase("X-KSE-DEBUG-ECXT")).ToArray();

			if (executionContextHeaders.Any())
			{
				_executionContextSetter.SetExecutionContext(executionContextHeaders.First().Value);
			}
		}
	}
}
