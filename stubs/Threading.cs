// Stands in for the maker's threading helpers (Enterprise.Common.Threading): delayed and periodic
// jobs on real timers, and a doer that runs an action at most once per period.
using System;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Common.Logging;

namespace Enterprise.Common.Threading
{
    /// <summary>
    /// Marks a class whose instances are used from several threads at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConcurrentAttribute : Attribute
    {
    }

    public interface IDelayedJobExecuter
    {
        CancellationTokenSource StartPeriodicJob(TimeSpan period, Action job);

        /// <summary>
        /// Runs the job once after the delay, unless it is cancelled first.
        /// </summary>
        CancellationTokenSource AddDelayedJob(TimeSpan delay, Action job);
    }

    public sealed class DelayedJobExecuter : IDelayedJobExecuter
    {
        private readonly IComponentLogger _logger;

        public DelayedJobExecuter(IComponentLogger logger)
        {
            _logger = logger;
        }

        public CancellationTokenSource StartPeriodicJob(TimeSpan period, Action job)
        {
            return Schedule(period, job, true);
        }

        public CancellationTokenSource AddDelayedJob(TimeSpan delay, Action job)
        {
            return Schedule(delay, job, false);
        }

        private CancellationTokenSource Schedule(TimeSpan delay, Action job, bool periodic)
        {
            var cancellation = new CancellationTokenSource();
            _ = Run(delay, job, periodic, cancellation.Token);
            return cancellation;
        }

        /// <summary>
        /// A job that throws is logged and, when periodic, runs again at the next period. Returns a
        /// task rather than void, so the caller's SynchronizationContext does not wait for a job
        /// that never ends.
        /// </summary>
        private async Task Run(TimeSpan delay, Action job, bool periodic, CancellationToken cancellationToken)
        {
            try
            {
                do
                {
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                    try
                    {
                        job();
                    }
                    catch (Exception exception)
                    {
                        _logger.WriteError("Delayed job failed: " + exception);
                    }
                }
                while (periodic);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    public sealed class InfrequentDoer
    {
        private readonly object _lock = new object();
        private readonly TimeSpan _period;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private DateTime _lastRun;

        public InfrequentDoer(TimeSpan period, ICurrentTimeProvider currentTimeProvider, bool firstRunImmediately)
        {
            _period = period;
            _currentTimeProvider = currentTimeProvider;
            _lastRun = firstRunImmediately ? DateTime.MinValue : currentTimeProvider.GetCurrentUtcTime();
        }

        /// <summary>
        /// Runs the action when a period has passed since its last successful run; an action that
        /// throws runs again at the next call.
        /// </summary>
        public void InfrequentDo(Action action)
        {
            lock (_lock)
            {
                var now = _currentTimeProvider.GetCurrentUtcTime();
                if (now - _lastRun < _period)
                {
                    return;
                }

                action();
                _lastRun = now;
            }
        }
    }
}
