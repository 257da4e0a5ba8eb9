using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    /// <summary>
    /// The stub instance to be used when filter logger shouldn't be used.
    /// </summary>
    /// <typeparam name="TMessage">The type of the message to be logged.</typeparam>
    public sealed class FilterLoggerStub<TMessage> : IFilterLogger<TMessage>
        where TMessage : IMessage
    {
        /// <summary>
        /// Does nothing, so skipped messages are not logged.
        /// </summary>
        public void WriteMessage(TMessage message, string handlerName)
        {
            //Intentionally left empty.            
        }
    }
}
