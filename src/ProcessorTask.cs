/*
 * Holds one message with its content id, the filter action chosen for it, and a scan result.
 * SetResult always updates the action but keeps an erroneous result once stored. GetResult packs
 * the three values into a ProcessResult.
 */
using Enterprise.Common.Kashell;
using InterceptorContext;
using System;

namespace BusinessRules.Scanning
{
    /// <summary>
    /// Represents core message handler task.
    /// </summary>
    /// <typeparam name="TMessage">The concrete messages type.</typeparam>
    public class ProcessorTask<TMessage> : CoreTask<TMessage> where TMessage : IMessage
    {
        #region Fields

        private KashellResult _kashellResult;
        /// <summary>
        /// Stays empty until SetResult stores a verdict.
        /// </summary>
        private string _verdictName = string.Empty;

        #endregion
        #region Constructors

        public ProcessorTask(TMessage message, Guid contentId) : base(message)
        {
            ContentId = contentId;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// FallbackProcessor compares this with FallbackStoreObject.Id to decide whether it handles
        /// the task.
        /// </summary>
        public Guid ContentId { get; private set; }

        #endregion

        public ProcessResult GetResult()
        {
            // Builds a new ProcessResult on every call from the current action, result and
            // verdict.
            return new ProcessResult(_kashellResult, Action, _verdictName);
        }

        /// <summary>
        /// The action is always replaced, but the result and verdict are replaced only while the
        /// stored result is not erroneous. Example: once an erroneous result with verdict "x" is
        /// stored, SetResult(Block, ok, "y") yields action Block with the erroneous result and
        /// verdict "x".
        /// </summary>
        public void SetResult(FilterAction filterAction, KashellResult kashellResult, string verdictName = "")
        {
            Action = filterAction;
            if (!_kashellResult.IsErroneous())
            {
                _kashellResult = kashellResult;
                _verdictName = verdictName;
            }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return "'" + Message.Subject + "'";
        }
    }
}
