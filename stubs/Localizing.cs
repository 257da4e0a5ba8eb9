// Stands in for the maker's localizing library (Enterprise.Common.Localizing) with its texts in
// Resources.resx, and for the licensing types that the licence log reads. These only carry data
// and texts: no licence is checked here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Enterprise.Common.Localizing;
using Enterprise.Eka.Interfaces.Licensing;

namespace Enterprise.Common.Localizing
{
    public interface IResourceProvider
    {
        string GetString(string name);
    }

    /// <summary>
    /// The texts of Resources.resx, in the current UI culture.
    /// </summary>
    public sealed class ResourceProvider : IResourceProvider
    {
        private static readonly ResourceManager Resources = new ResourceManager("Stubs.Resources", typeof(ResourceProvider).Assembly);

        public string GetString(string name)
        {
            return Resources.GetString(name, CultureInfo.CurrentUICulture) ?? throw new KeyNotFoundException("No text named " + name);
        }
    }

    public static class ResourcesStringsResourceProviderHelper
    {
        public static string GetString_AcceptedDomains_ActiveDirectoryNotAvailable(this IResourceProvider provider) => provider.GetString("AcceptedDomains_ActiveDirectoryNotAvailable");
        public static string GetString_Antispam_Notification_MessagePassed(this IResourceProvider provider) => provider.GetString("Antispam_Notification_MessagePassed");
        public static string GetString_Antispam_Notification_MessageBlocked(this IResourceProvider provider) => provider.GetString("Antispam_Notification_MessageBlocked");
        public static string GetString_Antispam_Notification_MessageDeleted(this IResourceProvider provider) => provider.GetString("Antispam_Notification_MessageDeleted");
        public static string GetString_Antivirus_Notification_MessagePassed(this IResourceProvider provider) => provider.GetString("Antivirus_Notification_MessagePassed");
        public static string GetString_Antivirus_Notification_MessageBlocked(this IResourceProvider provider) => provider.GetString("Antivirus_Notification_MessageBlocked");
        public static string GetString_Antivirus_Notification_MessageDeleted(this IResourceProvider provider) => provider.GetString("Antivirus_Notification_MessageDeleted");
        public static string GetString_AntivirusVerdict_Clean(this IResourceProvider provider) => provider.GetString("AntivirusVerdict_Clean");
        public static string GetString_AntivirusVerdict_Failure(this IResourceProvider provider) => provider.GetString("AntivirusVerdict_Failure");
        public static string GetString_AntivirusVerdict_PasswordProtected(this IResourceProvider provider) => provider.GetString("AntivirusVerdict_PasswordProtected");
        public static string GetString_AntivirusVerdict_LicenseViolation(this IResourceProvider provider) => provider.GetString("AntivirusVerdict_LicenseViolation");
        public static string GetString_Backup_Infected(this IResourceProvider provider) => provider.GetString("Backup_Infected");
        public static string GetString_Backup_Disinfected(this IResourceProvider provider) => provider.GetString("Backup_Disinfected");
        public static string GetString_Backup_Suspicious(this IResourceProvider provider) => provider.GetString("Backup_Suspicious");
        public static string GetString_Backup_Corrupted(this IResourceProvider provider) => provider.GetString("Backup_Corrupted");
        public static string GetString_Backup_TimedOut(this IResourceProvider provider) => provider.GetString("Backup_TimedOut");
        public static string GetString_Statistics_Antivirus_AttachmentFiltering(this IResourceProvider provider) => provider.GetString("Statistics_Antivirus_AttachmentFiltering");

        public static string GetString_Licensing_BlacklistedLogMessage(this IResourceProvider provider, object serialNumber, object machineName) =>
            string.Format(provider.GetString("Licensing_BlacklistedLogMessage"), serialNumber, machineName);

        public static string GetString_Licensing_BasesCorruptedLogMessage(this IResourceProvider provider, object hostName) =>
            string.Format(provider.GetString("Licensing_BasesCorruptedLogMessage"), hostName);

        public static string GetString_Licensing_ErrorLicenseLogMessage(this IResourceProvider provider, object reason, object hostName) =>
            string.Format(provider.GetString("Licensing_ErrorLicenseLogMessage"), reason, hostName);
    }

    public interface IEnumValueLocalizer<in T>
    {
        string GetLocalizedString(T enumerationValue);
    }

    /// <summary>
    /// Gives the texts of an enum's values as one dictionary.
    /// </summary>
    public abstract class EnumLocalizer<T>
    {
        public abstract IDictionary<T, string> GetLocalizedValuesDictionary(IResourceProvider resourceProvider);
    }

    public sealed class DictionaryBasedEnumValueLocalizer<T> : IEnumValueLocalizer<T>
    {
        private readonly IDictionary<T, string> _texts;

        public DictionaryBasedEnumValueLocalizer(IDictionary<T, string> texts)
        {
            _texts = texts;
        }

        public string GetLocalizedString(T enumerationValue)
        {
            return _texts[enumerationValue];
        }
    }

    /// <summary>
    /// Names the EnumLocalizer that holds an enum's texts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class EnumLocalizerTypeAttribute : Attribute
    {
        public EnumLocalizerTypeAttribute(Type localizerType)
        {
            LocalizerType = localizerType;
        }

        public Type LocalizerType { get; }
    }
}

namespace Enterprise.Eka.Interfaces.Licensing
{
    public enum InvalidityReason
    {
        None,
        Expired,
        Blacklisted,
        BasesChecksumMismatch,
        BasesSignatureMismatch
    }
}

namespace Enterprise.Common.Licensing
{
    public enum LicensingEventType
    {
        LicenseInvalid,
        BasesCorrupted
    }

    public sealed class LicenseKeyInfo
    {
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// The licensing state that the licensing service reports.
    /// </summary>
    public sealed class LicensingStatusInfo2
    {
        public InvalidityReason InvalidityReason { get; set; }
        public LicenseKeyInfo ActiveKey { get; set; }
        public bool IsFunctional { get; set; }
    }
}

namespace Enterprise.Licensing
{
    public sealed class InvalidityReasonEnumLocalizer : EnumLocalizer<InvalidityReason>
    {
        public override IDictionary<InvalidityReason, string> GetLocalizedValuesDictionary(IResourceProvider resourceProvider)
        {
            return Enum.GetValues(typeof(InvalidityReason)).Cast<InvalidityReason>()
                .ToDictionary(reason => reason, reason => resourceProvider.GetString("InvalidityReason_" + reason));
        }
    }
}
