/*
 * Warning-level event raised when outbound mail is found to be spam or phishing.
 */
namespace BusinessRules.Scanning.Logging
{
    using Enterprise.Common.Logging;

    public enum AntispamOutboundMailEvents
    {
        [EventSeverity(EventSeverity.Warning)]
        OutboundMailSpamOrPhishingDetected
    }
}
