/*
 * Holds the four headers that make up a release-as-is signature: message id, timestamp, server id
 * and signature.
 */
using Common.Emailing;

namespace BusinessRules.Scanning
{
	public sealed class ReleaseAsIsAdditionalHeaders
	{
		public ReleaseAsIsAdditionalHeaders(MessageHeader messageId, MessageHeader time, MessageHeader serverId, MessageHeader signature)
		{
			MessageId = messageId;
			Time = time;
			ServerId = serverId;
			Signature = signature;
		}

		public MessageHeader MessageId { get; }

		public MessageHeader Time { get; }

		public MessageHeader ServerId { get; }

		public MessageHeader Signature { get; }

		/// <summary>
		/// Builds a new array on each call, with the headers always in the order MessageId, Time,
		/// ServerId, Signature.
		/// </summary>
		public MessageHeader[] GetAllHeaders()
		{
			return
				new[]
				{
					MessageId,
					Time,
					ServerId,
					Signature
				};
		}
	}
}
