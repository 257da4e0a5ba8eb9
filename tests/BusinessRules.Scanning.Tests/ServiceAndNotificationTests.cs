/*
 * Tests two service-side pieces. The first is the provider that fills notification placeholders
 * from a scan context; its test builds the context by hand and asks for each placeholder name in
 * turn. The second is the entry point that starts the out-of-process service. Its test runs the
 * service with an empty test container, then reads back what the host recorded as started and the
 * process exit code.
 */
using System;
using System.Linq;
using BusinessRules.Scanning.OutprocInfrastructure;
using Common.Emailing;
using Enterprise.Common.LiteContainer;
using Enterprise.Common.OutprocInfrastructure;
using Enterprise.ObjectStore;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class ServiceAndNotificationTests
    {
        [Fact]
        public void MessageScanEntityValueProvider_GivesEachPlaceholderItsValue()
        {
            var received = new DateTime(2026, 12, 13, 9, 30, 0, DateTimeKind.Utc);
            var context = new ScanContext
            {
                Message = new TransportMailItem
                {
                    From = "a@corp.com",
                    To = "b@corp.com",
                    Cc = "c@corp.com",
                    DeliveryTime = received,
                    OriginalHeaders = new[] { new MessageHeader("X-One", "1"), new MessageHeader("X-Two", "2") }
                },
                OriginalSubject = "Original subject"
            };
            var provider = new MessageScanEntityValueProvider<ITransportMessage, string, ScanContext>(context);
            // This is set after the provider is built, yet BACKUP_STATUS reads true, so the
            // provider is expected to read the context when asked rather than copy it at
            // construction.
            context.WasBackuped = true;

            // SUBJECT comes from OriginalSubject, not the message, and RECV_TIME comes from
            // DeliveryTime. HEADERS joins each "Name: value" pair with Environment.NewLine.
            Assert.Equal(
                new object[] { "Original subject", "a@corp.com", "b@corp.com", "c@corp.com", received, "X-One: 1" + Environment.NewLine + "X-Two: 2", true },
                new[] { "SUBJECT", "FROM", "TO", "CC", "RECV_TIME", "HEADERS", "BACKUP_STATUS" }.Select(provider.GetValue));
        }

        [Fact]
        public void KseOutprocService_StartsTheServiceOnTheHostAndExitsSuccessfully()
        {
            var container = new TestContainer();
            // A nonzero code is set first, so the final check proves Run sets it back to 0.
            Environment.ExitCode = 3;

            // The container file, modules path and bases path are passed in that order, and each
            // must come out in the matching field of the started record.
            KseOutprocService.Run(new ContainerCreatorsHolder<TestContainer>(() => container), "container.xml", "modules", "bases");

            var started = OutprocService.Started;
            Assert.Equal(
                new object[] { "KSE", "Daldario Security for Exchange Servers", "modules", "bases", "container.xml", container },
                new[] { started.ServiceName, started.DisplayName, started.ModulesResolutionRelativePath, started.BasesRelativePath, started.OverrideContainerFileName, started.Container });
            Assert.Equal(0, Environment.ExitCode);
        }

        private sealed class TestContainer : IOutprocServiceContainerDeclaration
        {
        }

        /// <summary>
        /// Only Message, OriginalSubject and WasBackuped matter to the provider test; the rest
        /// return null, zero or the default.
        /// </summary>
        private sealed class ScanContext : IMessageScanContext<ITransportMessage, string>
        {
            public ITransportMessage Message { get; set; }
            public string ScanResult => null;
            public IStoreObject OriginalStoreObject => null;
            public FilterAction FilterAction { get; set; }
            public bool WasBackuped { get; set; }
            public TimeSpan ScanningTime => TimeSpan.Zero;
            public string OriginalSubject { get; set; }
            public string VerdictName => null;

            public int GetSpamConfidenceLevel()
            {
                return 0;
            }
        }
    }
}
