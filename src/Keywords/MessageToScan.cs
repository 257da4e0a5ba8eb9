/*
 * Input to KeywordsScanner: the subject, scanned as the first text block, and the stored body
 * parts, scanned after it in array order.
 */
namespace BusinessRules.Scanning.Keywords
{
    public sealed class MessageToScan
    {
        public MessageToScan(string subject, BodyPart[] bodyParts)
        {
            Subject = subject;
            BodyParts = bodyParts;
        }

        public string Subject { get; }
        public BodyPart[] BodyParts { get; }
    }
}
