/*
 * Information events for skipping a message because of the white list or a signed header.
 */
namespace BusinessRules.Scanning
{
    using Enterprise.Common.Logging;

    public enum MessageFilterEvents
    {
        [EventSeverity(EventSeverity.Information)]
        WhiteListSkipped, 

        [EventSeverity(EventSeverity.Information)]
        HeaderWithSignatureSkipped
    }
}
