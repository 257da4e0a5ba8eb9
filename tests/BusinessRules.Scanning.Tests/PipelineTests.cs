/*
 * Runs messages through subclasses of InterceptorProcessorBase and MessageProcessor. These are
 * wired to real loggers, event publishers, performance counters and a DeadlockWatcher, and the
 * scan step is a settable delegate. Each test sets Implementation, calls the interceptor's
 * Process, and checks the result, both logs, the published event names and the counters. The tests
 * show that system mailboxes are skipped before the processor and that the processor reports
 * events and counters around the delegate. The last two tests drive the watcher directly. The
 * overrun case runs in a helper process because it ends the process it runs in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BusinessRules.Scanning.Keywords;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.Common.Threading;
using Enterprise.ObjectStore;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    /// <summary>
    /// Being in the Keywords collection keeps this class from running alongside the scanner test
    /// that sets the keyword timeout variable.
    /// </summary>
    [Collection("Keywords")]
    public class PipelineTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        private readonly StringWriter _log = new StringWriter();
        private readonly StringWriter _resultLog = new StringWriter();
        /// <summary>
        /// Both publishers append their event names here, so the list holds processor and
        /// interceptor events in the order they were published.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        private readonly PerformanceCounterRepository _counters = new PerformanceCounterRepository();
        private readonly ComponentLogger _logger;
        private readonly TestProcessor _processor;
        private readonly TestInterceptor _interceptor;

        public PipelineTests()
        {
            _logger = new ComponentLogger(_log);
            var processorEvents = new ReactiveEventPublisher<MessageProcessorEvents>();
            processorEvents.Published += (eventType, message) => _events.Add(eventType.ToString());
            var interceptorEvents = new ReactiveEventPublisher<InterceptorEvents>();
            interceptorEvents.Published += (eventType, message) => _events.Add(eventType.ToString());
            var failureLog = new FailureLog(_folder.File("failures.log"));
            // The watcher allows a minute per message, far more than these tests need, so it does
            // not fire here.
            _processor = new TestProcessor(
                _logger,
                processorEvents,
                new FilterActionReactiveLogger(new ComponentLogger<FilterActionApplyingEvents>(_log)),
                new DeadlockWatcher(new DelayedJobExecuter(_logger), TimeSpan.FromMinutes(1), new CrashDumpCreator(_folder.Path, _logger), failureLog, failureLog),
                _counters)
            {
                MessageHeadersWriteSettings = new MessageHeadersWriteSettings { WriteMessageHeaders = true }
            };
            // The format's placeholders are filled with action, subject, sender and recipient, as
            // the BlockActionApplied line in the first test shows.
            _interceptor = new TestInterceptor(_logger, interceptorEvents, _processor, new MessageProcessingResultLogger(new ComponentLogger<MessageHandlerLoggerEvents>(_resultLog), "{0} '{1}' from {2} to {3}"));
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void Process_BlocksAMessageHoldingAKeyword()
        {
            var store = new FolderObjectStore(_folder.File("objects"));
            var body = new BodyPart(store.AddObject(Encoding.UTF8.GetBytes("Please pay the invoice.")), EmailTextFormat.PlainText);
            var scanner = new KeywordsScanner(new EmailTextParser(), new KeywordsMatcher(), store, new CurrentTimeProvider(), _logger);
            long activeWhileScanning = 0;
            _processor.Implementation = context =>
            {
                // Read inside the delegate, this shows one active scanning thread during
                // processing. After return the counter is back to 0.
                activeWhileScanning = _counters.ActiveScanningThreads.Value;
                var scan = scanner.Scan(new MessageToScan(context.Message.Subject, new[] { body }), new[] { "invoice" }, new KeywordsScanSettings(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(5)));
                var detected = scan.ResultsPerKeyword.Any(keyword => keyword.Verdict == KeywordsScanVerdict.Detected);
                return new ProcessResult(default, detected ? FilterAction.Block : FilterAction.Pass, "Keywords");
            };

            // The x-kse-debug-ecxt header value, flow-7, appears as a bracketed prefix on the
            // component log line.
            var result = _interceptor.Process(Message("b@corp.com", new MessageHeader("x-kse-debug-ecxt", "flow-7")));

            Assert.Equal(FilterAction.Block, result.Action);
            Assert.Contains("BlockActionApplied: Block 'Hello' from a@corp.com to b@corp.com", _resultLog.ToString());
            Assert.Contains("Information [flow-7] BlockActionApplied", _log.ToString());
            Assert.Equal(new[] { "MessageInformation", "ProcessingIsStarting", "Finished" }, _events);
            // In order: 1 active thread during the scan, 0 after it, one timing sample, one
            // scanned message and a rate of 1.
            Assert.Equal(new long[] { 1, 0, 1, 1, 1 }, new[] { activeWhileScanning, _counters.ActiveScanningThreads.Value, _counters.AverageScanningTime.Count, _counters.TotalScanned.Value, _counters.ScansPerSecond.Value });
        }

        [Fact]
        public void Process_LeavesSystemMailAlone()
        {
            var result = _interceptor.Process(Message("HealthMailbox0123456789abcdef0123456789abcdef@corp.com"));

            // A HealthMailbox recipient makes the interceptor return the shared Default result
            // without calling the processor, publishing events or writing a result line.
            Assert.Same(ProcessResult.Default, result);
            Assert.Equal(0, _processor.Calls);
            Assert.Empty(_events);
            Assert.Equal(string.Empty, _resultLog.ToString());
        }

        [Fact]
        public void Process_TurnsFailuresIntoFailedResults()
        {
            // A throwing delegate gives the shared Failed result, an error line built by
            // CreateLogMessage, and FinishedWithError in place of Finished.
            _processor.Implementation = context => throw new InvalidOperationException("scanner broke");
            var result = _interceptor.Process(Message("b@corp.com"));

            Assert.Same(ProcessResult.Failed, result);
            Assert.Contains("Error Processing of 'Hello' failed: scanner broke", _log.ToString());
            Assert.Equal(new[] { "MessageInformation", "ProcessingIsStarting", "FinishedWithError" }, _events);

            _processor.Implementation = context => new ProcessResult(new KashellResult(5), FilterAction.Pass, string.Empty);
            _processor.MessageHeadersWriteSettings = null;
            // With the header settings null, a NullReferenceException leaves Process, and
            // FinishedWithError is still published.
            Assert.Throws<NullReferenceException>(() => _interceptor.Process(Message("b@corp.com")));
            Assert.Equal("FinishedWithError", _events.Last());

            // After Dispose the processor returns Failed without calling the delegate. Calls and
            // TotalScanned both stay at 2, so the two earlier failed runs were each counted.
            _processor.Dispose();
            Assert.Same(ProcessResult.Failed, _interceptor.Process(Message("b@corp.com")));
            Assert.Equal(new long[] { 2, 2 }, new[] { _counters.TotalScanned.Value, (long)_processor.Calls });
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void Process_KeepsNewHeadersOnlyWhenTheSettingsSaySo(bool writeMessageHeaders, int expectedHeaders)
        {
            // Headers added during processing reach NewHeaders only when WriteMessageHeaders is
            // true.
            _processor.MessageHeadersWriteSettings = new MessageHeadersWriteSettings { WriteMessageHeaders = writeMessageHeaders };
            _processor.Implementation = context =>
            {
                context.Message.AddHeaders(new MessageHeader("X-Status", "scanned"));
                return new ProcessResult(default, FilterAction.Pass, string.Empty);
            };
            var message = Message("b@corp.com");

            _interceptor.Process(message);

            Assert.Equal(expectedHeaders, message.NewHeaders.Length);
        }

        [Fact]
        public void DeadlockWatcher_CancelsItsTimerWhenTheWorkFinishesInTime()
        {
            var failureLog = new FailureLog(_folder.File("failures.log"));
            var watcher = new DeadlockWatcher(new DelayedJobExecuter(_logger), TimeSpan.FromMilliseconds(200), new CrashDumpCreator(_folder.Path, _logger), failureLog, failureLog);

            // The work returns in time, so the 200 ms timer is cancelled. After 400 ms the folder
            // still holds no dump or failure log.
            Assert.Equal(42, watcher.Execute(() => 42));
            Thread.Sleep(400);

            Assert.Empty(Directory.GetFiles(_folder.Path));
        }

        [Fact]
        public void DeadlockWatcher_DumpsReportsAndEndsAProcessWhoseWorkOverruns()
        {
            // DeadlockHelper.dll must sit beside the test assembly. It gets the temporary folder
            // path, and its overrun ends that process, not the test runner.
            var helper = Path.Combine(AppContext.BaseDirectory, "DeadlockHelper.dll");
            using (var process = Process.Start(new ProcessStartInfo("dotnet", new[] { helper, _folder.Path }) { RedirectStandardError = true }))
            {
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000));

                // A nonzero exit code and the deadlock message on standard error show the watcher
                // ended the helper.
                Assert.NotEqual(0, process.ExitCode);
                Assert.Contains("Probable deadlock detected", error);
            }

            // The helper leaves exactly one non-empty .dmp file and writes the failure entries to
            // failures.log.
            Assert.Single(Directory.GetFiles(_folder.Path, "*.dmp"), dump => new FileInfo(dump).Length > 0);
            var failures = File.ReadAllText(_folder.File("failures.log"));
            Assert.Contains("Failure statistics: ApplicationAnalyzer Deadlock", failures);
            Assert.Contains("Process failure event saved", failures);
        }

        private static TransportMailItem Message(string recipient, params MessageHeader[] headers)
        {
            return new TransportMailItem { Subject = "Hello", From = "a@corp.com", To = recipient, AllRecipientEmailAddresses = recipient, OriginalHeaders = headers };
        }

        private sealed class TestInterceptor : InterceptorProcessorBase<TransportMailItem, ITransportMessage>
        {
            public TestInterceptor(ComponentLogger logger, IReactiveEventPublisher<InterceptorEvents> events, IMessageProcessor<ITransportMessage> processor, MessageProcessingResultLogger resultLogger)
                : base(logger, events, processor, resultLogger)
            {
            }

            public ProcessResult Process(TransportMailItem message)
            {
                // Calls the protected ProcessCore with a new id each time.
                return ProcessCore(Guid.NewGuid(), message);
            }
        }

        private sealed class TestProcessor : MessageProcessor<ITransportMessage>
        {
            public TestProcessor(IComponentLogger logger, IReactiveEventPublisher<MessageProcessorEvents> events, FilterActionReactiveLogger actionLogger, IDeadlockWatcher watcher, IPerformanceCounterRepository counters)
                : base(logger, events, actionLogger, watcher, counters)
            {
            }

            public Func<MessageContext<ITransportMessage>, ProcessResult> Implementation { get; set; }

            public int Calls { get; private set; }

            protected override ProcessResult ProcessImplementation(MessageContext<ITransportMessage> context)
            {
                // The count goes up before the delegate runs, so a throwing delegate is still
                // counted.
                Calls++;
                return Implementation(context);
            }

            protected override string CreateLogMessage(ITransportMessage message, Exception exception)
            {
                // Builds the "Processing of ... failed" text that the failure test looks for in
                // the log.
                return $"Processing of '{message.Subject}' failed: {exception.Message}";
            }
        }
    }
}
