// The library's example: dotnet run --project example -- <file.eml> <keyword>...
// Loads the .eml as a transport mail item, stores its body in the object store and runs it through
// an interceptor and a processor that scans it for the keywords and blocks it on a detection.
using System;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Keywords;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange;
using Enterprise.Common;
using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.Common.Threading;
using Enterprise.ObjectStore;
using InterceptorContext;

// Temp folder that holds the object store, the failure log and any crash dumps; it is kept between
// runs, and the failure log is appended to.
var workFolder = Path.Combine(Path.GetTempPath(), "security-example");
var logger = new ComponentLogger(Console.Out);
// args[0] is the .eml path, and every argument after it is a keyword, so a run with no arguments
// fails here on the index.
var message = TransportMailItem.Load(args[0]);
var objectStore = new FolderObjectStore(Path.Combine(workFolder, "objects"));
// The HTML body wins whenever it exists, and the text body is used only when there is no HTML; the
// chosen format travels with the stored bytes.
var isHtml = message.Mime.HtmlBody != null;
// The body is stored as UTF-8 bytes and referenced by the id AddObject returns; a message with
// neither body stores an empty object.
var body = new BodyPart(
    objectStore.AddObject(Encoding.UTF8.GetBytes((isHtml ? message.Mime.HtmlBody : message.Mime.TextBody) ?? string.Empty)),
    isHtml ? EmailTextFormat.Html : EmailTextFormat.PlainText);

// One FailureLog instance implements both the failure statistics sender and the failure event
// saver, so it is passed twice to the deadlock watcher.
var failureLog = new FailureLog(Path.Combine(workFolder, "failures.log"));
// The scanner gets the same object store the body was added to, and the keywords are all arguments
// after the file path.
var processor = new KeywordsProcessor(
    logger,
    new ReactiveEventPublisher<MessageProcessorEvents>(),
    new FilterActionReactiveLogger(new ComponentLogger<FilterActionApplyingEvents>(Console.Out)),
    new DeadlockWatcher(new DelayedJobExecuter(logger), TimeSpan.FromMinutes(1), new CrashDumpCreator(workFolder, logger), failureLog, failureLog),
    new PerformanceCounterRepository(),
    new KeywordsScanner(new EmailTextParser(), new KeywordsMatcher(), objectStore, new CurrentTimeProvider(), logger),
    new[] { body },
    args.Skip(1).ToArray())
{
    MessageHeadersWriteSettings = new MessageHeadersWriteSettings { WriteMessageHeaders = true }
};
var interceptor = new ExampleInterceptor(
    logger,
    new ReactiveEventPublisher<InterceptorEvents>(),
    processor,
    new MessageProcessingResultLogger(new ComponentLogger<MessageHandlerLoggerEvents>(Console.Out), "Action {0} applied to '{1}' from {2} to {3}"));

Console.WriteLine("Action: " + interceptor.Process(message).Action);
foreach (var keywordResult in processor.LastResult?.ResultsPerKeyword ?? new KeywordScanResult[0])
{
    Console.WriteLine(keywordResult);
}

internal sealed class ExampleInterceptor : InterceptorProcessorBase<TransportMailItem, ITransportMessage>
{
    public ExampleInterceptor(ComponentLogger logger, IReactiveEventPublisher<InterceptorEvents> publisher, IMessageProcessor<ITransportMessage> processor, MessageProcessingResultLogger resultLogger)
        : base(logger, publisher, processor, resultLogger)
    {
    }

    public ProcessResult Process(TransportMailItem message)
    {
        // Each call gets a fresh Guid, so two runs of the same message never share an id.
        return ProcessCore(Guid.NewGuid(), message);
    }
}

internal sealed class KeywordsProcessor : MessageProcessor<ITransportMessage>
{
    private readonly IKeywordsScanner _scanner;
    private readonly BodyPart[] _bodyParts;
    private readonly string[] _keywords;

    public KeywordsProcessor(IComponentLogger logger, IReactiveEventPublisher<MessageProcessorEvents> publisher, FilterActionReactiveLogger actionLogger, IDeadlockWatcher deadlockWatcher, IPerformanceCounterRepository counters, IKeywordsScanner scanner, BodyPart[] bodyParts, string[] keywords)
        : base(logger, publisher, actionLogger, deadlockWatcher, counters)
    {
        _scanner = scanner;
        _bodyParts = bodyParts;
        _keywords = keywords;
    }

    /// <summary>
    /// Overwritten by every scan; it stays null until ProcessImplementation has run, which the
    /// printing loop above allows for.
    /// </summary>
    public KeywordsScanResult LastResult { get; private set; }

    protected override ProcessResult ProcessImplementation(MessageContext<ITransportMessage> context)
    {
        // Only the subject comes from the message in the context; the body parts are the ones
        // fixed at construction, so every message processed scans that same body.
        LastResult = _scanner.Scan(new MessageToScan(context.Message.Subject, _bodyParts), _keywords, new KeywordsScanSettings(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(1)));
        // Only Detected blocks; a keyword whose verdict is Timeout or Error still lets the message
        // pass. For keywords "a" and "b" with verdicts Clean and Detected, the result is Block
        // with reason "Keywords".
        var detected = LastResult.ResultsPerKeyword.Any(result => result.Verdict == KeywordsScanVerdict.Detected);
        return new ProcessResult(default, detected ? FilterAction.Block : FilterAction.Pass, detected ? "Keywords" : string.Empty);
    }

    protected override string CreateLogMessage(ITransportMessage message, Exception exception)
    {
        // Includes the subject and the full exception text, stack trace included.
        return $"Keyword scan of '{message.Subject}' failed: {exception}";
    }
}
