/*
 * Events logged when a filter applies its pass, delete or block action, all at information
 * severity.
 */
namespace BusinessRules.Scanning
{
    using Enterprise.Common.Logging;

    public enum FilterActionApplyingEvents
    {
        [EventSeverity(EventSeverity.Information)]
        PassActionApplied, 

        [EventSeverity(EventSeverity.Information)]
        DeleteActionApplied, 

        [EventSeverity(EventSeverity.Information)]
        BlockActionApplied
    }
}
