using System;
using System.IO;
using System.Threading;
using BusinessRules.Scanning;
using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.Common.Threading;

// Runs work that never ends under a DeadlockWatcher; args[0] is the folder for the dump and the
// failure log.
var logger = new ComponentLogger(Console.Out);
var failureLog = new FailureLog(Path.Combine(args[0], "failures.log"));
var watcher = new DeadlockWatcher(
    new DelayedJobExecuter(logger),
    TimeSpan.FromMilliseconds(500),
    new CrashDumpCreator(args[0], logger),
    failureLog,
    failureLog);

return watcher.Execute(() =>
{
    Thread.Sleep(Timeout.Infinite);
    return 0;
});
