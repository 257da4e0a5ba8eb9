/*
 * Immutable reference to one stored mail body part: the object-store id where its raw text lives
 * and the format used to parse that text.
 */
using System;
using Common.Emailing;

namespace BusinessRules.Scanning.Keywords
{
    public sealed class BodyPart
    {
        public BodyPart(Guid objectStoredMailBodyId, EmailTextFormat contentType)
        {
            ObjectStoredMailBodyId = objectStoredMailBodyId;
            ContentType = contentType;
        }

        public Guid ObjectStoredMailBodyId { get; }
        public EmailTextFormat ContentType { get; }
    }
}
