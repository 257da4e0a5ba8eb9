/*
 * Recognizes messages that carry a valid signature header block and marks them so that later
 * filtering is skipped. CanHandle runs the signature check, and on success it logs the skip to
 * both the filter log and the component log. Handle then stamps the configured interceptor status
 * header with the "signature detected" status.
 */
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Scanning
{
	public sealed class HeaderWithSignatureBasedFilter<TMessage> where TMessage: IMessage
	{
		private readonly SignatureHeadersValidator _signatureHeadersValidator;

		private readonly string _interceptorStatusHeaderName;

		private readonly IComponentLogger<MessageFilterEvents> _logger;

		private readonly IFilterLogger<TMessage> _filterLogger;

		public HeaderWithSignatureBasedFilter(
			SignatureHeadersValidator signatureHeadersValidator, 
			string interceptorStatusHeaderName, 
			IComponentLogger<MessageFilterEvents> logger, 
			IFilterLogger<TMessage> filterLogger)
		{
			_signatureHeadersValidator = signatureHeadersValidator;
			_interceptorStatusHeaderName = interceptorStatusHeaderName;
			_logger = logger;
			_filterLogger = filterLogger;
		}

		public bool CanHandle(MessageContext<TMessage> context)
		{
			// The message counts as skipped exactly when its signature headers validate; see
			// SignatureHeadersValidator for what makes a signature valid.
			var messageSkipped = _signatureHeadersValidator.IsValid(context.Message);
			
			if (messageSkipped)
			{
				_filterLogger.WriteMessage(context.Message, this.ToString().TypeNameNormalize());
				_logger.Write(MessageFilterEvents.HeaderWithSignatureSkipped);
				_logger.WriteInformation(
				$"Message '{context.Message.Subject}' was skipped as it contains valid signature indicating that this message either was released from backup or it's a kse notification");
			}

			return messageSkipped;
		}

		public void Handle(MessageContext<TMessage> context)
		{
			// The header name is supplied by the constructor, and its value is the description
			// text of InterceptorStatus.MessageWithSignatureDetected.
			context.Message.AddHeaders(new MessageHeader
				{
					Name = _interceptorStatusHeaderName, 
					Value = EnumDescription.TryGet(InterceptorStatus.MessageWithSignatureDetected)
				});
		}
	}
}
