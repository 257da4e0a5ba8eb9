/*
 * Defines the signature header names and produces the exact byte sequence that is signed and later
 * verified.
 */
using System;
using System.Linq;
using System.Text;
using Common.Emailing;
using Enterprise.Common.Mailing;

namespace BusinessRules.Scanning
{
	public static class SignatureHeadersHelper
	{
		public const string MessageIdHeader = "message-id";

		public const string TimeStampHeader = "X-KSE-SignatureGenerationTimeStamp";

		public const string ServerIdHeader = "X-KSE-SignatureGenerationServerId";

		public const string SignatureHeader = "X-KSE-Signature";

		public static byte[] GetHeadersData(string from, string to, string subject, MessageHeader messageId, MessageHeader time)
		{
			// The data is the UTF-8 form of the uppercased sender, the sorted uppercased
			// recipients, the message id, the subject and the timestamp, joined with no
			// separators. Subject, id and time keep their original case.
			return
				Encoding.UTF8.GetBytes(
					from.ToUpperInvariant()
					+ ArrangeRecipientsForExchangeAddressReorderingBehaviorWorkaround(to.ToUpperInvariant())
					+ messageId.Value
					+ subject
					+ time.Value);
		}

		/// <summary>
		/// Recipient emails are sorted, so the same set of addresses in any order yields identical
		/// signed data.
		/// </summary>
		private static string ArrangeRecipientsForExchangeAddressReorderingBehaviorWorkaround(string toHeader) => toHeader.GetEmails().OrderBy(email => email).JoinEmails();
	}
}
