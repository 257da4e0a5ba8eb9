/*
 * Identifiers for the pass, block and delete actions a message handler logs.
 */
namespace BusinessRules.Scanning.Logging
{
    public enum MessageHandlerLoggerEvents
    {
        PassActionApplied, 
        BlockActionApplied, 
        DeleteActionApplied
    }
}
