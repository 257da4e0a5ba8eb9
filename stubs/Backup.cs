// Host stand-in for the backup service (BackupServices.ClientFacade, Enterprise.Backup.MetadataStore):
// a folder quarantine that keeps each object and its metadata XML side by side. Also holds the
// quarantine metadata types and the anti-spam engine's status names that the backuper maps.
using System.IO;
using System.Xml.Serialization;
using System;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using Enterprise.Backup.MetadataStore;
using Enterprise.ObjectStore;

namespace Enterprise.Backup.MetadataStore
{
    public sealed class Metadata
    {
        public string Xml { get; set; }
    }
}

namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
    public enum SenderType
    {
        Internal,
        External
    }

    public enum VerdictCodes
    {
        OkCleanDefault,
        Infected,
        Disinfected,
        Suspicious,
        Failure,
        PasswordProtected,
        TimedOut,
        KasError,
        KasEntityWasDeleted,
        KasDatabaseCorrupted,
        KasIsProtected,
        KasDisinfectedAndPassed,
        KasIncurable,
        KasSuspicion,
        KasWasScanned,
        KasInfected
    }

    public sealed class QuarantineMetadataPayload
    {
        public Guid StoreObjectId { get; set; }
        public Guid InstallationId { get; set; }
        public string MessageId { get; set; }
        public string Subject { get; set; }
        public string FromAddress { get; set; }
        public string ToAddresses { get; set; }
        public string CcAddresses { get; set; }
        public SenderType SenderType { get; set; }
        public long Size { get; set; }
        public DateTime TimeSent { get; set; }
        public DateTime TimeReceived { get; set; }
        public DateTime TimeAdded { get; set; }
        public string ClusterName { get; set; }
        public string ServerHostName { get; set; }
        public string Headers { get; set; }
    }
}

namespace BackupServices.ClientFacade
{
    public enum BackupLogEventType
    {
        Backup
    }

    public interface IQuarantineBackupInserter
    {
        /// <summary>
        /// Stores the object with its metadata; the inserter reads the object and closes it.
        /// </summary>
        void InsertObject(IStoreObject storeObject, Metadata metadata);
    }

    public interface IQuarantineBackupFacade
    {
        IQuarantineBackupInserter QuarantineBackupInserter { get; }
    }

    public interface ITypedMetadataParser
    {
        string SerializeTypedMetadata<T>(T payload);
    }

    public sealed class XmlTypedMetadataParser : ITypedMetadataParser
    {
        public string SerializeTypedMetadata<T>(T payload)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, payload);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Keeps each object as &lt;id&gt;.eml and its metadata as &lt;id&gt;.xml in one folder.
    /// </summary>
    public sealed class FolderQuarantine : IQuarantineBackupFacade, IQuarantineBackupInserter
    {
        private readonly string _folder;

        public FolderQuarantine(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public IQuarantineBackupInserter QuarantineBackupInserter => this;

        public void InsertObject(IStoreObject storeObject, Metadata metadata)
        {
            using (storeObject)
            using (var file = File.Create(Path.Combine(_folder, storeObject.Id + ".eml")))
            {
                storeObject.Stream.CopyTo(file);
            }

            File.WriteAllText(Path.Combine(_folder, storeObject.Id + ".xml"), metadata.Xml);
        }
    }
}

namespace Exchange.Scanning.Antispam.Interfaces
{
    /// <summary>
    /// Status names that the anti-spam engine reports for a scanned object.
    /// </summary>
    public enum KasStatus
    {
        error,
        entity_was_deleted,
        database_corrupted,
        is_protected,
        disinfected_and_passed,
        incurable,
        suspicion,
        was_scanned,
        infected
    }
}
