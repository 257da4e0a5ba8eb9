/*
 * Stores a copy of a scanned message in quarantine backup storage, for derived backupers to call.
 * BackupMessage logs the subject, builds a QuarantineMetadataPayload from the message, the store
 * object, the server environment and the installation identifier, and then passes that payload to
 * a caller-supplied setter for extra fields. It then inserts a fresh read handle of the store
 * object together with the serialized payload, and writes a backup event. Static helpers give
 * derived types sanitized .eml file names and a map from scan status strings to verdict codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning.AcceptedDomains;
using Common;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.ObjectStore;
using Exchange.Scanning.Antispam.Interfaces;
using InterceptorContext;
using static System.Environment;

namespace BusinessRules.Scanning
{
    /// <summary>
    ///     Base backuper, which contains common behaviour for different types of backupers
    /// </summary>
    public abstract class Backuper
    {
        /// <summary>
        /// Suffix that CreateMessageFileName appends after the sanitized name.
        /// </summary>
        private const string EmlFileNameExtension = ".eml";

        #region Fields

        /// <summary>
        /// Read once from configuration in the constructor and stamped into every payload built by
        /// FillCommonMetadata.
        /// </summary>
        private readonly Guid _installationIdentifier;
        private readonly IExchangeServerEnvironment _serverEnvironment;

        #endregion

        #region StringFields

        /// <summary>
        /// Keys are the ToString names of members from three enums, and lookups use the default
        /// case-sensitive string comparer. "Infected" (antivirus verdict) and "infected" (KAS
        /// status) are therefore separate keys with different codes. Two members with exactly the
        /// same name would make the static initializer throw.
        /// </summary>
        private static readonly IDictionary<string, VerdictCodes> ScanResultToVerdictCodeMap =
            new Dictionary<string, VerdictCodes>
            {
                {KasStatus.error.ToString(), VerdictCodes.KasError},
                {KasStatus.entity_was_deleted.ToString(), VerdictCodes.KasEntityWasDeleted},
                {KasStatus.database_corrupted.ToString(), VerdictCodes.KasDatabaseCorrupted},
                {KasStatus.is_protected.ToString(), VerdictCodes.KasIsProtected},
                {KasStatus.disinfected_and_passed.ToString(), VerdictCodes.KasDisinfectedAndPassed},
                {KasStatus.incurable.ToString(), VerdictCodes.KasIncurable},
                {KasStatus.suspicion.ToString(), VerdictCodes.KasSuspicion},
                {KasStatus.was_scanned.ToString(), VerdictCodes.KasWasScanned},
                {KasStatus.infected.ToString(), VerdictCodes.KasInfected},
                {VerdictCodes.OkCleanDefault.ToString(), VerdictCodes.OkCleanDefault},
                {BusinessRulesAntivirusVerdict.Infected.ToString(), VerdictCodes.Infected},
                {BusinessRulesAntivirusVerdict.Disinfected.ToString(), VerdictCodes.Disinfected},
                {BusinessRulesAntivirusVerdict.Suspicious.ToString(), VerdictCodes.Suspicious},
                {BusinessRulesAntivirusVerdict.Failure.ToString(), VerdictCodes.Failure},
                {BusinessRulesAntivirusVerdict.PasswordProtected.ToString(), VerdictCodes.PasswordProtected},
                {BusinessRulesAntivirusVerdict.TimedOut.ToString(), VerdictCodes.TimedOut}
            };

        #endregion

        #region Constructors

        /// <summary>
        /// The installation identity subset is loaded here, so a configuration failure surfaces at
        /// construction rather than during a backup.
        /// </summary>
        protected Backuper(BackuperParameters parameters)
        {
            Parameters = parameters;
            _serverEnvironment = parameters.ServerEnvironment;
            _installationIdentifier = parameters.ConfigurationManager.Load<IInstallationIdentitySubset>().InstallationIdentifier;
        }

        #endregion

        protected BackuperParameters Parameters { get; }

        #region Protected Methods

        protected void BackupMessage(IMessage message, string originalSubject, IStoreObject storeObject,
            Action<QuarantineMetadataPayload> customPropertiesSetter)
        {
            // The log text uses message.Subject, while the stored metadata uses originalSubject.
            Parameters.ComponentLogger.Write(EventSeverity.Information, CreateLogMessage(message.Subject));

            var payload = FillCommonMetadata(originalSubject, storeObject, message);
            // Runs after the common fields are filled, so the setter can add fields and can also
            // overwrite any common one.
            customPropertiesSetter(payload);

            // Inserts a newly opened read handle from Reopen rather than the caller's storeObject.
            Parameters.QuarantineBackupFacade.QuarantineBackupInserter.InsertObject(Reopen(storeObject),
                new Metadata {Xml = Parameters.TypedMetadataParser.SerializeTypedMetadata(payload)});

            Parameters.ComponentLogger.Write(BackupLogEventType.Backup);
        }

        protected static string CreateMessageFileName(string rawFileName)
        {
            // Example on Windows, where ':' and '/' are invalid: "Re: a/b" becomes "Re ab.eml". A
            // null or all-invalid name gives just ".eml".
            return GetValidFileName(rawFileName) + EmlFileNameExtension;
        }

        /// <summary>
        /// A null name is treated as empty. The set of invalid characters comes from
        /// Path.GetInvalidFileNameChars, so the result depends on the platform.
        /// </summary>
        protected static string GetValidFileName(string fileName)
        {
            // 'Getting' pattern is used to make it more clear about ToArray twice invocation.
            return
                new string(
                    (fileName ?? string.Empty).ToCharArray()
                        .Where(c => !Path.GetInvalidFileNameChars().Contains(c))
                        .ToArray());
        }

        protected static VerdictCodes ScanStatusToVerdictCode(string scanStatus)
        {
            // Throws KeyNotFoundException for a status that is not in the map, and
            // ArgumentNullException for null.
            return ScanResultToVerdictCodeMap[scanStatus];
        }

        protected abstract string CreateLogMessage(string messageSubject);

        #endregion

        #region Private Methods

        private QuarantineMetadataPayload FillCommonMetadata(string originalSubject, IStoreObject storeObject,
            IMessage message)
        {
            // Read once so that both date fallbacks share the same instant. TimeAdded below reads
            // the clock again and can be slightly later.
            var dateNow = Parameters.CurrentTimeProvider.GetCurrentUtcTime();

            var payload = new QuarantineMetadataPayload
            {
                StoreObjectId = storeObject.Id,
                TimeSent = message.SubmitTime.GetSqlValidDateTimeOrDefault(dateNow),
                Subject = originalSubject,
                FromAddress = message.From,
                Size = storeObject.Size,
                TimeReceived = message.DeliveryTime.GetSqlValidDateTimeOrDefault(dateNow),
                TimeAdded = Parameters.CurrentTimeProvider.GetCurrentUtcTime(),
                ToAddresses = message.To,
                ClusterName = _serverEnvironment.DagClusterInformation.Name,
                ServerHostName = _serverEnvironment.CanonicalServerHostName,
                InstallationId = _installationIdentifier,
                CcAddresses = message.Cc,
                Headers = GetHeadersString(message),
                MessageId = message.MessageId,
                SenderType = Parameters.AcceptedDomainsProvider.GetSenderType(message.From)
            };

            return payload;
        }

        private static string GetHeadersString(IMessage message)
        {
            // Each header becomes "Name=Value", joined by Environment.NewLine. For example, X-A:1
            // and X-B:2 give "X-A=1" and "X-B=2" on separate lines, and no headers give an empty
            // string.
            return
                message.NewHeaders
                    .GetEmptyIfNull()
                    .Select(header => header.Name + "=" + header.Value)
                    .JoinToString(NewLine);
        }

        private static IStoreObject Reopen(IStoreObject storeObject)
        {
            // The new reference is disposed on return, while the stream opened from it is handed
            // to the caller.
            using (var objectReference = storeObject.GetNewReference())
            {
                return objectReference.OpenForRead();
            }
        }

        #endregion
    }
}
