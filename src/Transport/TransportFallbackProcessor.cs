/*
 * Handles fallback-object tasks for transport messages. Before the base class sets the fallback
 * action, it adds an interceptor status header whose value comes from the fallback-object status.
 */
using Common.Emailing;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Scanning.Transport
{
    /// <summary>
    /// Represents the core message handler for transport message wrappers.
    /// </summary>
    /// <typeparam name="TMessage">The transport message.</typeparam>
    public class TransportFallbackProcessor<TMessage> : FallbackProcessor<TMessage> where TMessage : ITransportMessage
    {
        /// <summary>
        /// Name of the status header added to each handled message.
        /// </summary>
        private readonly string _interceptorStatusHeaderName;

        #region Constructors

        public TransportFallbackProcessor(FilterAction fallbackObjectAction, string interceptorStatusHeaderName) :
            base(fallbackObjectAction)
        {
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        #endregion

        protected override void UpdateProperties(ProcessorTask<TMessage> task)
        {
            // The base implementation is empty. FallbackProcessor.Handle calls this method before
            // assigning the fallback action.
            base.UpdateProperties(task);
            // Uses AddHeaders, so the header joins the message's new headers, which
            // MessageProcessorBase clears when header writing is disabled.
            task.Message.AddHeaders(
                new MessageHeader()
                {
                    Name = _interceptorStatusHeaderName,
                    Value = InterceptorStatus.FallbackObject.TryGet()
                });
        }
    }
}
