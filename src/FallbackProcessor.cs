using InterceptorContext;
namespace BusinessRules.Scanning
{
    /// <summary>
    /// Handles tasks whose content is the fallback store object by giving them a fixed configured
    /// action.
    /// </summary>
    public abstract class FallbackProcessor<TMessage> : IHandler<ProcessorTask<TMessage>> where TMessage : IMessage
    {
        private readonly FilterAction _fallbackObjectAction;

        protected FallbackProcessor(FilterAction fallbackObjectAction)
        {
            _fallbackObjectAction = fallbackObjectAction;
        }

        #region IHandler<MessageTask<IMessageWrapper>> Members

        /// <summary>
        /// Determines whether the specified handler can handle the task resolved previously.
        /// </summary>
        /// <param name="task">The task.</param>
        public bool CanHandle(ProcessorTask<TMessage> task)
        {
            // Only tasks for the fallback store object's id are claimed.
            return task.ContentId == FallbackStoreObject.Id;
        }

        /// <summary>
        /// Handles the specified task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void Handle(ProcessorTask<TMessage> task)
        {
            // Properties are updated before the action is set, so overrides see the task before
            // its fallback action.
            UpdateProperties(task);
            task.Action = _fallbackObjectAction;
        }

        protected virtual void UpdateProperties(ProcessorTask<TMessage> task)
        {
        }

        #endregion
    }
}
