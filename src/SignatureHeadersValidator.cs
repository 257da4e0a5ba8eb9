/*
 * Checks whether a message carries a valid release-as-is signature. All four signature headers
 * must appear exactly once, and the timestamp must parse and be younger than the expiration
 * period. A public key must be listed for the signing server, and the RSA signature must verify
 * over the data rebuilt from the message's own sender, recipients and subject. Any failed step
 * returns false, and most failures are logged at information level. PublicKeyListSubset must be
 * set before IsValid is called.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Emailing;
using Common.Helpers;
using Configuration.SecurityForExchange.Backup;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace BusinessRules.Scanning
{
	public sealed class SignatureHeadersValidator
	{
		public SignatureHeadersValidator(RsaSignatureManager signatureManager, TimeSpan signatureExpirationPeriod, ICurrentTimeProvider currentTimeProvider, IComponentLogger logger)
		{
			_signatureManager = signatureManager;
			_signatureExpirationPeriod = signatureExpirationPeriod;
			_currentTimeProvider = currentTimeProvider;
			_logger = logger;
		}

		public IBackupReleaseAsIsPublicKeyListSubset PublicKeyListSubset { get; set; }

		public bool IsValid(InterceptorContext.IMessage message)
		{
			var timeStampHeader = GetHeaderOrDefaultByName(message, SignatureHeadersHelper.TimeStampHeader);
			var serverIdHeader = GetHeaderOrDefaultByName(message, SignatureHeadersHelper.ServerIdHeader);
			var signatureHeader = GetHeaderOrDefaultByName(message, SignatureHeadersHelper.SignatureHeader);
			var messageIdHeader = GetHeaderOrDefaultByName(message, SignatureHeadersHelper.MessageIdHeader);

			// A header that is missing, or present more than once, arrives here as null, so either
			// case rejects the message.
			if (timeStampHeader == null || serverIdHeader == null || signatureHeader == null || messageIdHeader == null)
			{
				return false;
			}

			// With a one-hour period, a message signed at 10:00 and checked at 11:00 is rejected,
			// because an elapsed time equal to the period already counts as expired. A timestamp
			// that does not parse takes this same branch.
			if (!DateTime.TryParse(timeStampHeader.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var timeStamp) || 
			    _currentTimeProvider.GetCurrentUtcTime() - timeStamp >= _signatureExpirationPeriod)
			{
				_logger.WriteInformation($"Message with id {message.MessageId} contains expired signature. Signing time was {timeStamp}.");
				return false;
			}

			// SingleOrDefault returns null when no key matches, but throws if two listed keys
			// share the same server id.
			var serverPublicKey = PublicKeyListSubset.Items.SingleOrDefault(
				publicKey => publicKey.ServerId == serverIdHeader.Value);

			if (serverPublicKey == null)
			{
				_logger.WriteInformation("Public key for server " + serverIdHeader.Value + " was not found. Attempt to check signature in message with id " + message.MessageId + " .");
				return false;
			}

			// The signed data is rebuilt from the current From, To and Subject, so a change to any
			// of them after signing makes the check fail.
			var headersData = SignatureHeadersHelper.GetHeadersData(
				message.From, 
				message.To, 
				message.Subject, 
				messageIdHeader, 
				timeStampHeader);

			_logger.WriteVerbose($"Checking signature for message {message.MessageId}. From: {message.From}, To: {message.To}, Subject: {message.Subject}");
			var signatureIsValid = _signatureManager.IsValid(headersData, Convert.FromBase64String(signatureHeader.Value), serverPublicKey.Key.ToArray());
			if (!signatureIsValid)
			{
				_logger.WriteInformation($"Message with id {message.MessageId} contains invalid signature.");
				return false;
			}
			
			return true;
		}

		private MessageHeader GetHeaderOrDefaultByName(InterceptorContext.IMessage message, string name)
		{
			// Names are compared ignoring case, so headers that differ only in case count as
			// duplicates.
			var headers = message.OriginalHeaders.Where(header => header.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToArray();

			if (headers.Length > 1)
			{
				_logger.WriteInformation($"Message contains multiple headers {name}.");
				return null;
			}

			if (headers.Length < 1)
			{
				return null;
			}

			return headers.Single();
		}

		private readonly RsaSignatureManager _signatureManager;

		private readonly TimeSpan _signatureExpirationPeriod;

		private readonly ICurrentTimeProvider _currentTimeProvider;

		private readonly IComponentLogger _logger;
	}
}
