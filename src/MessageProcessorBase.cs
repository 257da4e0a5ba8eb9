/*
 * Base for message processors. Process wraps the derived ProcessCore with performance counters, a
 * deadlock watcher, an information log, and start and finish events. Afterwards it clears new
 * headers when header writing is disabled. MessageHeadersWriteSettings must be assigned before
 * Process is called, because it is dereferenced after every successful ProcessCore. Dispose only
 * sets a flag, after which Process returns Failed without doing any work.
 */
using System;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.PerformanceCounters;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    /// <summary>
    ///     Base for processors of all types of messages.
    /// </summary>
    /// <typeparam name="TMessage">Type of the message to be processed.</typeparam>
    public abstract class MessageProcessorBase<TMessage> : IMessageProcessor<TMessage>, IDisposable where TMessage : class, IMessage
    {
        #region Fields

        private readonly IDeadlockWatcher _deadlockWatcher;
        private readonly IComponentLogger _componentLogger;
        private readonly IPerformanceCounterRepository _counterRepository;
        private readonly IReactiveEventPublisher<MessageProcessorEvents> _reactiveEventPublisher;

        /// <summary>
        /// Set by Dispose and checked at the start of each Process call.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MessageProcessorBase{TMessage}" /> class.
        /// </summary>
        /// <param name="deadlockWatcher">Deadlock watcher instance.</param>
        /// <param name="componentLogger">Log4Net wrapper to log errors.</param>
        /// <param name="counterRepository">Counter repository to maintain scanning statistics.</param>
        /// <param name="reactiveEventPublisher">Convenient way to log messages.</param>
        protected MessageProcessorBase(
            IDeadlockWatcher deadlockWatcher,
            IComponentLogger componentLogger,
            IPerformanceCounterRepository counterRepository,
            IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher)
        {
            _deadlockWatcher = deadlockWatcher;
            _componentLogger = componentLogger;
            _counterRepository = counterRepository;
            _reactiveEventPublisher = reactiveEventPublisher;
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Processing constants which depends on mode of operation.
        /// </summary>
        public IMessageHeadersWriteSettings MessageHeadersWriteSettings { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Processes a message based on the policy rules and returns the processing result for the message.
        /// </summary>
        public ProcessResult Process(MessageContext<TMessage> context)
        {
            // If it's disposed.
            if (_isDisposed)
            {
                // A disposed processor returns early, so no counters are touched and no events are
                // published.
                return ProcessResult.Failed;
            }

            // Both counter scopes close when the using blocks exit, and that happens after the
            // finally block has incremented the totals.
            using (_counterRepository.ActiveScanningThreads.Start())
            using (_counterRepository.AverageScanningTime.Start())
            {
                try
                {
                    // The whole scan runs inside the watcher, and the result returned by the
                    // lambda becomes Process's result.
                    return _deadlockWatcher.Execute(
                        () =>
                        {
                            _componentLogger.WriteInformation(
                                string.Format(
                                    "Message scanning requested. Interceptor={0}; Subject='{1}'; Message Id={2}",
                                    context.Message.InterceptorType,
                                    context.Message.Subject,
                                    context.Message.MessageId));
                            // The start event is published before ProcessCore, so every start is
                            // paired with either Finished or FinishedWithError.
                            _reactiveEventPublisher.Publish(MessageProcessorEvents.ProcessingIsStarting, context.Message);

                            var result = ProcessCore(context);

                            // Runs after ProcessCore, so headers added during processing are
                            // dropped when writing is disabled.
                            if (!MessageHeadersWriteSettings.WriteMessageHeaders)
                            {
                                context.Message.NewHeaders = new Common.Emailing.MessageHeader[0];
                            }

                            // The finish event depends only on whether the Kashell result is
                            // erroneous, not on the filter action.
                            _reactiveEventPublisher.Publish(result.KashellResult.IsErroneous() ? MessageProcessorEvents.FinishedWithError : MessageProcessorEvents.Finished, context.Message);

                            return result;
                        });
                }
                catch
                {
                    // Covers exceptions from ProcessCore and from the watcher itself. The event is
                    // published and the exception is then rethrown unchanged.
                    _reactiveEventPublisher.Publish(MessageProcessorEvents.FinishedWithError, context.Message);

                    throw;
                }
                finally
                {
                    // Counts every call that passed the disposed check, including those that
                    // threw.
                    _counterRepository.TotalScanned.Increment();
                    _counterRepository.ScansPerSecond.Increment();
                }
            }
        }

        public void Dispose()
        {
            // Injected dependencies are not disposed here.
            _isDisposed = true;
        }

        #endregion


        protected abstract ProcessResult ProcessCore(MessageContext<TMessage> context);
    }
}
