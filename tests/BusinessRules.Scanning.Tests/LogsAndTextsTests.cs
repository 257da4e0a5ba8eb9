/*
 * Checks logging and text helpers by writing to StringWriters and a CSV file and comparing lines.
 * It covers the transport scanning logger, the bases-consistency logger, the license log helper,
 * and the filter-action and verdict localizers. Expected texts come from the same ResourceProvider
 * the code uses, so the tests check which resource is picked and how it is filled in, not its
 * wording.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Eka.Interfaces.Licensing;
using InterceptorContext;
using Xunit;
using static BusinessRules.Scanning.Tests.PreprocessFilterTests;

namespace BusinessRules.Scanning.Tests
{
    public class LogsAndTextsTests
    {
        private readonly ResourceProvider _texts = new ResourceProvider();

        [Fact]
        public void TransportScanningLogger_WritesTheEventTheCsvRowAndTheComponentLine()
        {
            using (var folder = new TempFolder())
            {
                var log = new StringWriter();
                var csv = folder.File("s.csv");
                // The logger writes both to the component log and to a CSV file in the temporary
                // folder. The Domains class below makes the sender a@c internal.
                var logger = new ScanLogger(new ComponentLogger<ScanningLoggerEvents>(log), new CsvDataLogger<ScanningLoggerMessage>(csv));
                var context = new ScanContext
                {
                    Message = new TransportMailItem { MessageId = "m1", From = "a@c", To = "b@d", Subject = "Hi" },
                    FilterAction = FilterAction.Block,
                    VerdictName = "EICAR",
                    ScanningTime = TimeSpan.FromSeconds(1.5)
                };
                // The first call passes a product verdict, Disinfected, which names the event line
                // and fills the last CSV column. The second call's event line comes straight after
                // the first call's two lines.
                logger.WriteMessageProcessed(context, null, "Infected", "Signature", "Full", "Disinfected");
                logger.WriteMessageProcessed(context, null, "Clean");

                Assert.Equal(new[]
                {
                    "Information MessageProcessed: Disinfected",
                    "Information Processed. MessageId: m1 Verdict: Infected Product verdict: Disinfected Action performed: Block From:\ta@c To: b@d Subject:\tHi InterceptorName: Transport Sender Type: Internal.",
                    "Information MessageProcessed: Clean"
                }, Lines(log).Take(3));
                // Index 1 is the first data row after the header. The timestamp comes from
                // FixedTime, the 1.5 s scan time prints as 00:00:01.500, and the sender-type
                // column reads Internal because of Domains.
                Assert.Equal("2026-12-13 10:00:00.000,00:00:01.500,m1,a@c,b@d,,Hi,0,Infected,EICAR,,01/01/0001 00:00:00,01/01/0001 00:00:00,Transport,Antivirus,Block,Email,,,Signature,Internal,Full,,Disinfected",
                    File.ReadAllLines(csv)[1]);
            }
        }

        [Fact]
        public void BasesConsistencyLogger_ReportsEachInconsistencyAndTheRecoveryOnce()
        {
            var log = new StringWriter();
            var logger = new BasesConsistencyLogger<UpdateStatus>(new ComponentLogger(log));
            // Tracing true, false, false, true, true: each inconsistent status logs an error, the
            // first consistent status after them logs the recovery once, and the first and last
            // consistent ones log nothing.
            foreach (var consistent in new[] { true, false, false, true, true })
            {
                logger.UpdateStatus = new UpdateStatus { IsConsistent = consistent };
            }

            var error = "Error Bases are not consistent";
            Assert.Equal(new[] { error, error, "Information Bases are updated to consistent state" }, Lines(log));
        }

        [Fact]
        public void LicenseLogHelper_WritesTheEntryOfTheFirstReasonThatApplies()
        {
            var host = Dns.GetHostName();
            // The host name is filled into the corrupted-bases text.
            var corrupted = "Information BasesCorrupted: " + _texts.GetString_Licensing_BasesCorruptedLogMessage(host);
            var invalid = "Information LicenseInvalid: ";

            // Blacklisted is written as an invalid-licence entry filled with the key's serial
            // number and the machine name.
            Assert.Equal(invalid + _texts.GetString_Licensing_BlacklistedLogMessage("S-1", Environment.MachineName), WriteLicence(InvalidityReason.Blacklisted, false));
            // Both base mismatch reasons give the corrupted-bases entry, whether the licence is
            // functional or not.
            Assert.Equal(corrupted, WriteLicence(InvalidityReason.BasesChecksumMismatch, true));
            Assert.Equal(corrupted, WriteLicence(InvalidityReason.BasesSignatureMismatch, false));
            // Other reasons are written as a generic error that holds the localized reason name
            // and the host.
            Assert.Equal(invalid + _texts.GetString_Licensing_ErrorLicenseLogMessage(_texts.GetString("InvalidityReason_Expired"), host), WriteLicence(InvalidityReason.Expired, false));
            // None writes nothing, so the joined result is empty.
            Assert.Equal("", WriteLicence(InvalidityReason.None, true));
        }

        [Fact]
        public void Localizers_GiveATextForEachKnownValue()
        {
            foreach (var (kind, localizer) in new (string, IEnumValueLocalizer<FilterAction>)[] { ("Antispam", new AntispamFilterActionValueLocalizer(_texts)), ("Antivirus", new AntivirusFilterActionValueLocalizer(_texts)) })
            {
                // The enum's values, in order, map to the Passed, Blocked and Deleted resources
                // under each localizer's kind prefix. This also requires exactly three enum
                // values. A value outside the enum throws InvalidEnumValueException.
                Assert.Equal(new[] { "Passed", "Blocked", "Deleted" }.Select(text => _texts.GetString(kind + "_Notification_Message" + text)), Enum.GetValues<FilterAction>().Select(localizer.GetLocalizedString));
                Assert.Throws<InvalidEnumValueException>(() => localizer.GetLocalizedString((FilterAction)3));
            }

            var verdicts = new BusinessRulesAntivirusVerdictLocalizer().GetLocalizedValuesDictionary(_texts);
            // Every antivirus verdict has a non-empty localized text.
            Assert.All(Enum.GetValues<BusinessRulesAntivirusVerdict>(), verdict => Assert.NotEmpty(verdicts[verdict]));
            Assert.True(1.IsKnownAntivirusVerdict());
            Assert.False(5.IsKnownAntivirusVerdict());
            Assert.False(4.IsKnownAntivirusVerdict());
        }

        private string WriteLicence(InvalidityReason reason, bool isFunctional)
        {
            var log = new StringWriter();
            // Only the active key's serial number is set, and the blacklisted text uses it.
            var status = new LicensingStatusInfo2 { InvalidityReason = reason, IsFunctional = isFunctional, ActiveKey = new LicenseKeyInfo { SerialNumber = "S-1" } };
            LicenseLogHelper.WriteToLog(new ComponentLogger<LicensingEventType>(log), status, _texts);
            return string.Join("|", Lines(log));
        }

        private sealed class ScanLogger : TransportScanningLoggerBase<TransportMailItem, object, ScanContext>
        {
            /// <summary>
            /// "Antivirus" names the scanner in the CSV row, "Processed." opens the component line,
            /// and FixedTime supplies the CSV timestamp.
            /// </summary>
            public ScanLogger(IComponentLogger<ScanningLoggerEvents> logger, ICsvDataLogger<ScanningLoggerMessage> csv)
                : base(logger, "Antivirus", new FixedTime(), csv, "Processed.", new Domains())
            {
            }
        }

        private sealed class Domains : IAcceptedDomainsProvider
        {
            /// <summary>
            /// Only a@c counts as internal, which gives Internal in both the component line and the
            /// CSV row.
            /// </summary>
            public bool IsAddressInternal(string address)
            {
                return address == "a@c";
            }

            public string GetFirstAcceptedDomainName()
            {
                return "c";
            }
        }
    }
}
