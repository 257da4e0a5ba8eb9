/*
 * Copies a MIME stream from source to destination while applying the given header updates.
 */
namespace BusinessRules.Scanning
{
    using System.Collections.Generic;
    using System.IO;

    using Common.Emailing;

    public interface IMimeCopier
    {
        void CopyMimeWithHeadersProcessing(
            Stream sourceStream,
            Stream destinationStream,
            IList<MessageHeader> messageHeadersToUpdate);
    }
}
