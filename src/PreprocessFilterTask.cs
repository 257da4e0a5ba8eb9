using InterceptorContext;

namespace BusinessRules.Scanning
{
    /// <summary>
    /// A simple implementation of the task
    /// </summary>
    /// <typeparam name="TMessage">The concrete message type.</typeparam>
    public sealed class PreprocessFilterTask<TMessage> : CoreTask<TMessage> where TMessage : IMessage
    {
        #region Constructors

        /// <summary>
        /// Task wrapper used to run a message through the preprocess filters.
        /// </summary>
        public PreprocessFilterTask(TMessage message)
            : base(message)
        {
        }

        #endregion

        public override string ToString()
        {
            // Used in logs; a null subject shows as ''.
            return string.Format("'{0}'", Message.Subject);
        }
    }
}
