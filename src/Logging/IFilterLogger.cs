/*
 * Writes a filtered message to the log together with the name of its handler.
 */
namespace BusinessRules.Scanning.Logging
{
    using InterceptorContext;

    public interface IFilterLogger<in TMessage>
        where TMessage : IMessage
    {
        void WriteMessage(TMessage message, string handlerName);
    }
}
