/*
 * Tests Backuper through a subclass that opens up its protected members. One test runs a full
 * backup of a stored object into a folder quarantine, then reads back the .eml copy and the XML
 * metadata. The other checks the static scan-status and file-name helpers. The backup test wires
 * file-backed pieces: an LDIF-driven accepted-domains provider for the sender type, a folder
 * object store, a fixed clock and a fresh installation identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning.AcceptedDomains;
using Common;
using Common.Emailing;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.ObjectStore;
using InterceptorContext;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class BackuperTests
    {
        private sealed class InstallationIdentity : IInstallationIdentitySubset
        {
            /// <summary>
            /// A new random identifier for each run, which the test expects to find as the
            /// metadata's InstallationId.
            /// </summary>
            public Guid InstallationIdentifier { get; } = Guid.NewGuid();
        }

        private sealed class TestBackuper : Backuper
        {
            public TestBackuper(BackuperParameters parameters)
                : base(parameters)
            {
            }

            public void Backup(IMessage message, IStoreObject storeObject)
            {
                // The callback edits the metadata payload before it is written. The asserts show
                // its MessageId is kept, while Subject comes from the second argument, "Original",
                // and not from the message.
                BackupMessage(message, "Original", storeObject, payload => payload.MessageId = "set-by-caller");
            }

            public static string FileName(string rawFileName)
            {
                return CreateMessageFileName(rawFileName);
            }

            public static VerdictCodes Verdict(string scanStatus)
            {
                return ScanStatusToVerdictCode(scanStatus);
            }

            protected override string CreateLogMessage(string messageSubject)
            {
                // Checked through "Backing up Hello" in the log, which shows the base passes in
                // the message's subject.
                return "Backing up " + messageSubject;
            }
        }

        [Fact]
        public void BackupMessage_PutsTheObjectAndItsMetadataInTheQuarantine()
        {
            using (var temp = new TempFolder())
            {
                File.WriteAllText(temp.File("ad.ldif"), "dn: CN=corp.com,CN=Configuration\nobjectClass: msExchAcceptedDomain\n"
                    + "msExchAcceptedDomainName: corp.com\nmsExchAcceptedDomainFlags: 0\n");
                var log = new StringWriter();
                var logger = new ComponentLogger<BackupLogEventType>(log);
                var directory = new LdifDirectory(temp.File("ad.ldif"), "CN=Configuration");
                // The provider loads the file when it is built; the one-hour period keeps the
                // timer from rereading it during the test.
                var domains = new AcceptedDomainsProvider(directory, directory, new DelayedJobExecuter(logger), logger,
                    TimeSpan.FromHours(1), null, false);
                var store = new FolderObjectStore(temp.File("store"));
                var quarantine = temp.File("quarantine");
                var time = new FixedTime();
                var identity = new InstallationIdentity();
                var environment = new ExchangeServerEnvironment();
                var backuper = new TestBackuper(new BackuperParameters(environment, new ConfigurationStore(identity), logger, store,
                    new FolderQuarantine(quarantine), new XmlTypedMetadataParser(), time, domains));
                // SubmitTime is MinValue, yet the payload's TimeSent equals the fixed clock's Now,
                // so the backup takes its time from the time provider.
                var message = new TransportMailItem { Subject = "Hello", From = "a@corp.com", SubmitTime = DateTime.MinValue };
                message.AddHeaders(new MessageHeader("Name", "Value"));
                var content = new byte[] { 1, 2, 3 };
                var id = store.AddObject(content);

                using (var storeObject = store.OpenObject(id))
                {
                    backuper.Backup(message, storeObject);
                    // The stream is still readable after the backup, so Backuper leaves the
                    // caller's store object open and the using block disposes it.
                    Assert.True(storeObject.Stream.CanRead);
                }

                // The quarantine files are named after the store id: the raw bytes go to .eml and
                // the metadata to .xml.
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(quarantine, id + ".eml")));
                QuarantineMetadataPayload payload;
                using (var reader = File.OpenText(Path.Combine(quarantine, id + ".xml")))
                {
                    payload = (QuarantineMetadataPayload)new XmlSerializer(typeof(QuarantineMetadataPayload)).Deserialize(reader);
                }

                Assert.Equal(SenderType.Internal, payload.SenderType);
                Assert.Equal(time.Now, payload.TimeSent);
                // Headers are flattened as Name=Value.
                Assert.Equal("Name=Value", payload.Headers);
                Assert.Equal("set-by-caller", payload.MessageId);
                Assert.Equal("Original", payload.Subject);
                Assert.Equal(identity.InstallationIdentifier, payload.InstallationId);
                Assert.Equal(environment.DagClusterInformation.Name, payload.ClusterName);
                Assert.Equal(environment.CanonicalServerHostName, payload.ServerHostName);
                // Size is the byte count of the stored content, three here.
                Assert.Equal(3, payload.Size);
                Assert.Contains("Backing up Hello", log.ToString());
                // The log ends with a line reading Backup, so a last entry follows the subject
                // line.
                Assert.EndsWith("Backup" + Environment.NewLine, log.ToString());
            }
        }

        [Fact]
        public void ScanStatusesAndFileNames_FollowTheirRules()
        {
            // The verdict lookup is case-sensitive: "Was_Scanned" throws KeyNotFoundException,
            // while "was_scanned" maps to KasWasScanned.
            Assert.Throws<KeyNotFoundException>(() => TestBackuper.Verdict("Was_Scanned"));
            Assert.Equal(VerdictCodes.KasWasScanned, TestBackuper.Verdict("was_scanned"));
            Assert.Equal(VerdictCodes.Infected, TestBackuper.Verdict("Infected"));
            // Every invalid file-name character is removed and .eml is appended, so "a" + invalid
            // characters + "b" gives ab.eml. Null gives just .eml.
            Assert.Equal("ab.eml", TestBackuper.FileName("a" + new string(Path.GetInvalidFileNameChars()) + "b"));
            Assert.Equal(".eml", TestBackuper.FileName(null));
        }
    }
}
