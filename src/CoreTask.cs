/*
 * Holds a message fixed at construction alongside a filter action that any caller can change.
 */
using System;

namespace BusinessRules.Scanning
{
    using InterceptorContext;

    public abstract class CoreTask<TMessage> where TMessage : IMessage
    {
        protected CoreTask(TMessage message)
        {
            Message = message; 
        }
        /// <summary>
        /// The private setter means only this class, not derived tasks, can assign it.
        /// </summary>
        public TMessage Message { get; private set; }
        public FilterAction Action { get; set; }
    }
}
