/*
 * Antivirus verdicts with explicit, non-contiguous numeric values, localized through the localizer
 * type named in the attribute.
 */
namespace BusinessRules.Scanning
{
    using Enterprise.Common.Localizing;
    using Enterprise.Common.Utilities;

    [EnumLocalizerType(typeof(BusinessRulesAntivirusVerdictLocalizer))]
    public enum BusinessRulesAntivirusVerdict
    {
        Clean = 0,

        Infected = 1,

        Disinfected = 2,

        Suspicious = 3,

        /// <summary>
        /// Marked obsolete but still holds value 5, so the numbers around it stay unchanged.
        /// </summary>
        [ObsoleteEnumValue]
        Corrupted = 5,

        Failure = 8,

        PasswordProtected = 10,

        TimedOut = 11,

        LicenseViolation = 12,

        AttachmentFilteringVerdict = 100,

        KsnVerdict = 200
    }
}
