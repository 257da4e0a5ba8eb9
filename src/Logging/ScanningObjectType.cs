/*
 * Kinds of scanned object: body, attachment or the whole email.
 */
namespace BusinessRules.Scanning.Logging
{
    public enum ScanningObjectType
    {
        Body,

        Attachment,

        Email
    }
}
