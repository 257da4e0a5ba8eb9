using System;
using System.IO;
using System.Linq;
using BusinessRules.Scanning.Logging;
using BusinessRules.Scanning.Transport;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.ObjectStore;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class PreprocessFilterTests
    {
        [Fact]
        public void BasesStatusBasedFilter_SkipsWhileBasesAreInconsistent_AndLogsTheSkip()
        {
            // Disposing the folder deletes the CSV file with it, so each run starts with no rows.
            using (var folder = new TempFolder())
            {
                // Both component loggers below write into this one writer, so the last assertion
                // sees the two skips in the order they were logged.
                var support = new StringWriter();
                // The test reads rows[1] and rows[2] as the two skips, so whatever line the CSV
                // logger writes first is not checked.
                var rowLog = new CsvDataLogger<ScanningLoggerMessage>(folder.File("s.csv"));
                // The filter type is named BasesFilter_7, yet the logged name expected below has
                // no suffix, so the logger is expected to drop the numbered tail.
                var filter = new BasesFilter_7(new GeneralFilterLogger<TransportMailItem>(new FixedTime(), rowLog, new ComponentLogger(support)));
                var task = new PreprocessFilterTask<TransportMailItem>(new TransportMailItem());

                // Consistent bases leave the message for scanning; only inconsistent ones make the
                // filter claim the task. Handle is never called, so the skip row checked below
                // must come from CanHandle itself when it returns true.
                filter.Status.IsConsistent = true;
                Assert.False(filter.CanHandle(task));
                filter.Status.IsConsistent = false;
                Assert.True(filter.CanHandle(task));

                // This logger takes the filter name as a plain string, and the part type of the
                // item appears as its own CSV column.
                new VsapiFilterLogger(new FixedTime(), rowLog, new ComponentLogger(support)).WriteMessage(new VsapiMailItem { PartType = MessagePartType.Attachment }, "F");

                // The "+" is how the runtime writes a nested type inside its declaring class in a
                // full type name.
                var name = "BusinessRules.Scanning.Tests.PreprocessFilterTests+BasesFilter";
                var rows = File.ReadAllLines(folder.File("s.csv"));
                Assert.Contains("," + name + ",Skipped,", rows[1]);
                Assert.Contains(",F,Skipped,Attachment,", rows[2]);
                Assert.Equal(new[] { "Information Message skipped by filter " + name, "Information Message skipped by filter F" }, Lines(support));
            }
        }

        [Fact]
        public void RecipientAddressBasedFilter_SkipsWhenEveryRecipientIsWhiteListed()
        {
            var log = new StringWriter();
            // The only whitelist entry is *@corp.com. The message below has a mixed-case address
            // and a space after the comma, so matching is expected to ignore case and trim each
            // address.
            var filter = new WhiteListFilter(new ComponentLogger<MessageFilterEvents>(log), "*@corp.com");
            var message = new TransportMailItem { Subject = "Hi", AllRecipientEmailAddresses = "a@corp.com, B@Corp.com" };

            // One recipient outside the whitelist is enough to keep the message for scanning.
            Assert.False(filter.CanHandle(new TransportMailItem { AllRecipientEmailAddresses = "a@corp.com, x@other.com" }));
            Assert.True(filter.CanHandle(message));
            filter.Handle(message);

            Assert.Equal(new[] { "Information WhiteListSkipped", "Information The message with subject 'Hi' was skipped because all of its recipients are in the whitelist." }, Lines(log));
            var header = Assert.Single(message.NewHeaders);
            // The value is compared with InterceptorStatus.WhiteList.TryGet() rather than a
            // literal, so the test follows whatever text that status yields.
            Assert.Equal(("X-Status", InterceptorStatus.WhiteList.TryGet()), (header.Name, header.Value));
        }

        [Fact]
        public void TransportFallbackProcessor_TakesOnlyTheFallbackObject()
        {
            var processor = new TransportFallbackProcessor<TransportMailItem>(FilterAction.Block, "X-Status");
            // The task carries FallbackStoreObject.Id; the random id on the next line is refused.
            var task = new ProcessorTask<TransportMailItem>(new TransportMailItem(), FallbackStoreObject.Id);

            Assert.False(processor.CanHandle(new ProcessorTask<TransportMailItem>(task.Message, Guid.NewGuid())));
            Assert.True(processor.CanHandle(task));
            processor.Handle(task);

            var header = Assert.Single(task.Message.NewHeaders);
            // The action comes from the processor's constructor, and the header name is the one
            // passed to it.
            Assert.Equal((FilterAction.Block, "X-Status", InterceptorStatus.FallbackObject.TryGet()), (task.Action, header.Name, header.Value));
        }

        [Fact]
        public void ProcessorTask_KeepsTheFirstErrorButTheLatestAction()
        {
            var task = new ProcessorTask<TransportMailItem>(new TransportMailItem(), Guid.NewGuid());
            // Trace: code 0 with Pass is not kept as an error. Code 7 is the first nonzero result,
            // so its verdict "Failed" stays and code 9 is ignored. The action follows the last
            // call, so it is Delete.
            task.SetResult(FilterAction.Pass, new KashellResult(0), "Clean");
            task.SetResult(FilterAction.Block, new KashellResult(7), "Failed");
            task.SetResult(FilterAction.Delete, new KashellResult(9), "Other");

            var result = task.GetResult();
            Assert.Equal((7, "Failed", FilterAction.Delete), (result.KashellResult.Code, result.VerdictName, result.Action));
        }

        /// <summary>
        /// Rows: stored 3 and scanned 7 give 7, a raise. Stored 7 and scanned 3 keep 7, since the
        /// level is never lowered. A stored -1 is kept when ignoreNonSpamLevel is false and
        /// replaced by 7 when it is true.
        /// </summary>
        [Theory]
        [InlineData(3, 7, false, 7)]
        [InlineData(7, 3, true, 7)]
        [InlineData(-1, 7, false, -1)]
        [InlineData(-1, 7, true, 7)]
        public void MessageSclModifier_OnlyRaisesTheLevel(int stored, int scanned, bool ignoreNonSpamLevel, int expected)
        {
            var message = new TransportMailItem();
            message.SetScl(stored);
            new MessageSclModifier<object>().ModifyMessageScl(new ScanContext { Message = message, Scl = scanned }, ignoreNonSpamLevel);
            Assert.Equal(expected, message.GetScl());
        }

        // The lines without their time stamps.
        internal static string[] Lines(StringWriter log)
        {
            // Each nonblank line must start with a 24-character stamp; a shorter one makes
            // Substring throw.
            return log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Substring(24)).ToArray();
        }

        internal sealed class UpdateStatus : IUpdateStatus
        {
            public bool IsConsistent { get; set; }
        }

        /// <summary>
        /// Only Message and Scl are set by the theory, and GetSpamConfidenceLevel hands back that
        /// same Scl. The get-only members stay at their defaults.
        /// </summary>
        internal sealed class ScanContext : IMessageScanContext<TransportMailItem, object>
        {
            public TransportMailItem Message { get; set; }
            public object ScanResult { get; }
            public IStoreObject OriginalStoreObject { get; }
            public FilterAction FilterAction { get; set; }
            public bool WasBackuped { get; set; }
            public TimeSpan ScanningTime { get; set; }
            public string OriginalSubject { get; }
            public string VerdictName { get; set; }
            public int Scl { get; set; }

            public int GetSpamConfidenceLevel()
            {
                return Scl;
            }
        }

        // Named like the numbered types that the container generates.
        private sealed class BasesFilter_7 : BasesStatusBasedFilter<TransportMailItem>
        {
            public BasesFilter_7(IFilterLogger<TransportMailItem> logger)
                : base(logger, "X-Status")
            {
            }

            /// <summary>
            /// One instance for the life of the filter, so the test changes it in place and
            /// GetUpdateStatus sees each change.
            /// </summary>
            public UpdateStatus Status { get; } = new UpdateStatus();

            protected override IUpdateStatus GetUpdateStatus()
            {
                return Status;
            }
        }

        private sealed class WhiteListFilter : RecipientAddressBasedFilter<TransportMailItem>
        {
            /// <summary>
            /// The same component logger fills both logger slots of the base, which is why both
            /// whitelist lines land in one writer. The general filter logger is a stub, so nothing
            /// from it is checked.
            /// </summary>
            public WhiteListFilter(ComponentLogger<MessageFilterEvents> logger, params string[] whiteList)
                : base(new FilterLoggerStub<TransportMailItem>(), logger, logger, "X-Status")
            {
                SetRecipientAddressWhiteList(whiteList);
            }
        }
    }
}
