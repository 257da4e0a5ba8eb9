/*
 * Turns a filter action into the matching "action applied" event and writes it to a component
 * logger. MessageProcessor calls Log with the action of each successful processing result.
 */
using Enterprise.Common.Helpers;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    public sealed class FilterActionReactiveLogger
    {
        #region Fields

        /// <summary>
        /// Static and shared by all instances. Only Pass, Block and Delete have entries.
        /// </summary>
        private static readonly OneToOneMapper<FilterAction, FilterActionApplyingEvents> LoggerFilterActionAppliedEvents =
            new OneToOneMapper<FilterAction, FilterActionApplyingEvents>
            {
                {FilterAction.Pass, FilterActionApplyingEvents.PassActionApplied},
                {FilterAction.Block, FilterActionApplyingEvents.BlockActionApplied},
                {FilterAction.Delete, FilterActionApplyingEvents.DeleteActionApplied}
            };

        private readonly IComponentLogger<FilterActionApplyingEvents> _reactiveLogger;

        #endregion

        #region Constructors

        public FilterActionReactiveLogger(IComponentLogger<FilterActionApplyingEvents> reactiveLogger)
        {
            _reactiveLogger = reactiveLogger;
        }

        #endregion

        #region Public Methods

        public void Log(FilterAction filterAction)
        {
            // Maps through the static table and writes just the event, with no message text.
            _reactiveLogger.Write(LoggerFilterActionAppliedEvents.Map(filterAction));
        }

        #endregion
    }
}
