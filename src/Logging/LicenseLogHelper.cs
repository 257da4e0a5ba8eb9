/*
 * Writes at most one licensing event explaining why a license status is unusable, taking the first
 * matching case: blacklisted key, corrupted bases, then any other non-functional state. Messages
 * come localized from the resource provider; when the reason is neither blacklisting nor a bases
 * mismatch and the status is functional, nothing is written.
 */
using System;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Eka.Interfaces.Licensing;
using Enterprise.Licensing;

namespace BusinessRules.Scanning.Logging
{
    public static class LicenseLogHelper
    {
        public static void WriteToLog(IComponentLogger<LicensingEventType> componentLogger, LicensingStatusInfo2 licensingStatus, IResourceProvider resourceProvider)
        {
            // Checked first, so a blacklisted key is reported as LicenseInvalid with its serial
            // number and the machine name whatever IsFunctional says.
            if (licensingStatus.InvalidityReason == InvalidityReason.Blacklisted)
            {
                var blacklistedLogMessage = ResourcesStringsResourceProviderHelper.GetString_Licensing_BlacklistedLogMessage(resourceProvider, licensingStatus.ActiveKey.SerialNumber, Environment.MachineName);

                componentLogger.Write(blacklistedLogMessage, LicensingEventType.LicenseInvalid);
            }
            else if (AreBasesInvalid(licensingStatus))
            {
                // A checksum or signature mismatch is reported as BasesCorrupted, also without
                // looking at IsFunctional; this branch and the next use the DNS host name instead
                // of Environment.MachineName.
                var basesCorruptedLogMessage = ResourcesStringsResourceProviderHelper.GetString_Licensing_BasesCorruptedLogMessage(resourceProvider, System.Net.Dns.GetHostName());

                componentLogger.Write(basesCorruptedLogMessage, LicensingEventType.BasesCorrupted);
            }
            else if (!licensingStatus.IsFunctional)
            {
                string errorLicenseLogMessage;

                // The invalidity reason appears as its localized name, looked up in a dictionary
                // built from the resource provider on every call.
                errorLicenseLogMessage = ResourcesStringsResourceProviderHelper.GetString_Licensing_ErrorLicenseLogMessage(
                    resourceProvider,
                    new DictionaryBasedEnumValueLocalizer<InvalidityReason>(new InvalidityReasonEnumLocalizer().GetLocalizedValuesDictionary(resourceProvider)).GetLocalizedString(licensingStatus.InvalidityReason),
                    System.Net.Dns.GetHostName());

                componentLogger.Write(errorLicenseLogMessage, LicensingEventType.LicenseInvalid);
            }
        }

        private static bool AreBasesInvalid(LicensingStatusInfo2 licensingStatus)
        {
            return licensingStatus.InvalidityReason == InvalidityReason.BasesChecksumMismatch
                || licensingStatus.InvalidityReason == InvalidityReason.BasesSignatureMismatch;
        }
    }
}
