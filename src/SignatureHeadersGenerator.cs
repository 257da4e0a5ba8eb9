/*
 * Creates the release-as-is signature headers for an outgoing message. A fresh GUID message id and
 * the current UTC timestamp are combined with sender, recipients and subject, and the result is
 * signed with the configured RSA private key. The cached server id header is added. Both
 * PrivateKeySubset and ServerProductInstallation must be set before GenerateHeaders is called.
 * Without the first, the key read fails; without the second, the server id header is still unset.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Emailing;
using Common.Helpers;
using Configuration.SecurityForExchange.Backup;
using Configuration.SecurityForExchange.ExchangeServer;

using Enterprise.Common;
using Enterprise.Common.Logging;

namespace BusinessRules.Scanning
{
	public sealed class SignatureHeadersGenerator
	{
		public SignatureHeadersGenerator(RsaSignatureManager signatureManager, ICurrentTimeProvider currentTimeProvider, IComponentIdAwareComponentLogger logger)
		{
			_signatureManager=signatureManager;
			_currentTimeProvider = currentTimeProvider;
			_logger = logger;
		}

		public IBackupReleaseAsIsPrivateKeySubset PrivateKeySubset { get; set; }

		public IServerProductInstallation3 ServerProductInstallation
		{
			get => _serverProductInstallation;
			// Setting the installation also rebuilds the cached server id header, so that header
			// always matches the current installation.
			set
			{
				_serverProductInstallation = value;
				_serverIdHeader = new MessageHeader(SignatureHeadersHelper.ServerIdHeader, _serverProductInstallation.ServerIdentifier);
			}
		}

		public ReleaseAsIsAdditionalHeaders GenerateHeaders(string from, string to, string subject)
		{
			// The timestamp is written with the invariant culture, which matches the culture
			// SignatureHeadersValidator uses to parse it back.
			var time = new MessageHeader(SignatureHeadersHelper.TimeStampHeader, _currentTimeProvider.GetCurrentUtcTime().ToString(CultureInfo.InvariantCulture));
			var messageId = new MessageHeader(SignatureHeadersHelper.MessageIdHeader, Guid.NewGuid().ToString());
			
			// The signed bytes are built in the same way the validator rebuilds them, so any
			// change here must be made on both sides.
			var headersData = SignatureHeadersHelper.GetHeadersData(from, to, subject, messageId, time);

			_logger.WriteVerbose($"Generating signature for message {messageId.Value}. From: {from}, To: {to}, Subject: {subject}");
			var signature = new MessageHeader(
				SignatureHeadersHelper.SignatureHeader,
				Convert.ToBase64String(_signatureManager.GetSignature(headersData, PrivateKeySubset.Key.ToArray())));

			return new ReleaseAsIsAdditionalHeaders(messageId, time, _serverIdHeader, signature);
		}

#pragma warning disable IDE1006, SA1306 // Naming rules violation
		private IServerProductInstallation3 _serverProductInstallation;

		private MessageHeader _serverIdHeader;
#pragma warning restore IDE1006, SA1306 // Naming rules violation

		private readonly RsaSignatureManager _signatureManager;

		private readonly ICurrentTimeProvider _currentTimeProvider;

		private readonly IComponentIdAwareComponentLogger _logger;
	}
}
