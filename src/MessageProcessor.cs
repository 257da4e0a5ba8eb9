using System;
using Common.PerformanceCounters;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    /// <summary>
    ///     Represents message processor for standard mode of operation.
    /// </summary>
    public abstract class MessageProcessor<TMessage> : MessageProcessorBase<TMessage> where TMessage : class, IMessage
    {
        #region Fields

        private readonly IComponentLogger _logger;
        private readonly FilterActionReactiveLogger _filterActionReactiveLogger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MessageProcessor{TMessage}" /> class.
        /// </summary>
        /// <param name="logger">Log4Net wrapper to log errors.</param>
        /// <param name="reactiveEventPublisher">Convenient way to log messages.</param>
        protected MessageProcessor(
            IComponentLogger logger,
            IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher,
            FilterActionReactiveLogger filterActionReactiveLogger,
            IDeadlockWatcher deadlockWatcher,
            IPerformanceCounterRepository counterRepository)
            : base(deadlockWatcher, logger, counterRepository, reactiveEventPublisher)
        {
            _logger = logger;
            _filterActionReactiveLogger = filterActionReactiveLogger;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Wraps the concrete processing so handled exceptions are logged and turned into
        /// ProcessResult.Failed instead of propagating.
        /// </summary>
        protected override ProcessResult ProcessCore(MessageContext<TMessage> context)
        {
            return ExceptionHandling.CriticalExceptionSafeHandle(() =>
                {
                    var processResult = ProcessImplementation(context);

                    // Logged only on success; the failure path below logs no filter action.
                    _filterActionReactiveLogger.Log(processResult.Action);

                    return processResult;
                },
                exception =>
                {
                    _logger.Write(EventSeverity.Error, CreateLogMessage(context.Message, exception));

                    return ProcessResult.Failed;
                });
        }

        /// <summary>
        ///     Process the message core using provided context.
        /// </summary>
        /// <param name="context">The process context.</param>
        /// <returns>The process result.</returns>
        protected abstract ProcessResult ProcessImplementation(MessageContext<TMessage> context);

        protected abstract string CreateLogMessage(TMessage message, Exception exception);
        #endregion
    }
}
