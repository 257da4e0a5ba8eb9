/*
 * Writes a message into the replay directory as a new .eml file with a random name. It copies the
 * MIME content while injecting routing headers in front of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Collections;

namespace BusinessRules.Scanning
{
	public sealed class ReplayDirectoryBasedEmailSender
	{
		public ReplayDirectoryBasedEmailSender(ReplayDirectoryProvider replayDirectoryProvider, IMimeCopier mimeCopier)
		{
			_replayDirectoryProvider = replayDirectoryProvider;
			_mimeCopier = mimeCopier;
		}

		public void Send(Stream mimeContent, string fromAddress, IEnumerable<string> toAddresses, params MessageHeader[] additionalXHeaders)
		{
			// FileShare.None keeps the file locked for the whole copy, so no other reader can pick
			// up a half-written file.
			using (var targetFile = new FileStream(Path.Combine(_replayDirectoryProvider.ReplayDirectory, Path.GetRandomFileName() + ".eml"), FileMode.Create, FileAccess.Write, FileShare.None))
			{
				// The end-marker header goes before any additional headers, so those headers
				// follow the injected routing block.
				var endOfXKseHeadersBlockHeader = _endOfReplayBlockHeader.Yield();
				if (additionalXHeaders != null)
				{
					endOfXKseHeadersBlockHeader = endOfXKseHeadersBlockHeader.Concat(additionalXHeaders);
				}

				// The injected header order is one X-Sender, then one X-Receiver for each
				// recipient, then the end marker, then any additional headers. Two recipients give
				// five headers before any extras.
				_mimeCopier.CopyMimeWithHeadersProcessing(
					mimeContent,
					targetFile,
					new[]
					{
						new MessageHeader(XSenderHeader, fromAddress)
					}
					.Concat(toAddresses.Select(recipient => new MessageHeader(XReceiversHeader, recipient)))
					.Concat(endOfXKseHeadersBlockHeader)
					.ToArray());
			}
		}

		private readonly ReplayDirectoryProvider _replayDirectoryProvider;
		private readonly IMimeCopier _mimeCopier;

		private const string XReceiversHeader = "X-Receiver";

		private const string XSenderHeader = "X-Sender";

		private readonly MessageHeader _endOfReplayBlockHeader = new MessageHeader("X-EndOfInjectedXHeaders", "MessageSnapshot-End injected headers");
	}
}
