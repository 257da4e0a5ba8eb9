/*
 * Runs a callback under a watchdog timer: if the callback has not returned within the configured
 * timeout, the process is treated as deadlocked. A crash dump is written, failure statistics are
 * sent, a failure event is saved, and the process is then terminated.
 */
using System;

using Enterprise.Common;
using Enterprise.Common.Ksn;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.Common.Threading;

namespace BusinessRules.Scanning
{
	public sealed class DeadlockWatcher: IDeadlockWatcher
	{
		public DeadlockWatcher(
			IDelayedJobExecuter delayedJobExecuter,
			TimeSpan deadlockTimeout,
			ICrashDumpCreator crashDumpCreator,
			IServiceSideFailureStatisticsSender failureStatisticsSender,
			IProcessFailureEventSaver processFailureEventSaver)
		{
			_delayedJobExecuter = delayedJobExecuter;
			_deadlockTimeout = deadlockTimeout;
			_crashDumpCreator = crashDumpCreator;
			_failureStatisticsSender = failureStatisticsSender;
			_processFailureEventSaver = processFailureEventSaver;
		}

		public T Execute<T>(Func<T> execute)
		{
			// The job is scheduled before the callback starts, so the timeout measures the
			// callback's whole run.
			var cancelableJob = _delayedJobExecuter.AddDelayedJob(_deadlockTimeout, delegate
			{
				// The lock lets only one expired job collect data at a time, so two overdue
				// callbacks do not write dumps in parallel.
				lock (_dataCollectingLock)
				{
					var failureMessage = "Probable deadlock detected. Object was processing too long. Timeout: " + _deadlockTimeout;
					_crashDumpCreator.CreateDumpForProcess(System.Diagnostics.Process.GetCurrentProcess().Id, true, failureMessage);
					_failureStatisticsSender.SendStatistics(Enterprise.Eka.Interfaces.ZufLight.FailedComponentId.ApplicationAnalyzer, Enterprise.Eka.Interfaces.ZufLight.FailureKind.Deadlock, "");
					_processFailureEventSaver.SaveFailureEvent();
					// FailFast ends the process immediately, without running finally blocks, so
					// nothing after the data collection above runs.
					Environment.FailFast(failureMessage);
				}
			});

			try
			{
				return execute();
			}
			finally
			{
				// The cancellation sits in finally, so the timer is removed whether the callback
				// returns or throws.
				cancelableJob.Cancel();
			}
		}

		private readonly IDelayedJobExecuter _delayedJobExecuter;

		private readonly TimeSpan _deadlockTimeout;

		private readonly ICrashDumpCreator _crashDumpCreator;

		private readonly IServiceSideFailureStatisticsSender _failureStatisticsSender;

		private readonly IProcessFailureEventSaver _processFailureEventSaver;

		private readonly object _dataCollectingLock = new object();
	}
}
