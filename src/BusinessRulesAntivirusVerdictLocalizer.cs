/*
 * Builds the table that maps each antivirus verdict to its localized display string, drawing
 * several entries from the backup resource strings.
 */
using System.Collections.Generic;

using Enterprise.Common.Localizing;

namespace BusinessRules.Scanning
{
	public sealed class BusinessRulesAntivirusVerdictLocalizer: EnumLocalizer<BusinessRulesAntivirusVerdict>
	{
		public override IDictionary<BusinessRulesAntivirusVerdict, string> GetLocalizedValuesDictionary(IResourceProvider resourceProvider)
		{
			// Two verdicts share one text: both Infected and KsnVerdict map to the backup
			// "infected" string. AttachmentFilteringVerdict takes its text from the statistics
			// resources.
			var dictionary = new Dictionary<BusinessRulesAntivirusVerdict, string>
							{
								{BusinessRulesAntivirusVerdict.Clean, resourceProvider.GetString_AntivirusVerdict_Clean()},
								{BusinessRulesAntivirusVerdict.Infected, resourceProvider.GetString_Backup_Infected()},
								{BusinessRulesAntivirusVerdict.Disinfected, resourceProvider.GetString_Backup_Disinfected()},
								{BusinessRulesAntivirusVerdict.Suspicious, resourceProvider.GetString_Backup_Suspicious()},
								{BusinessRulesAntivirusVerdict.Corrupted, resourceProvider.GetString_Backup_Corrupted()},
								{BusinessRulesAntivirusVerdict.Failure, resourceProvider.GetString_AntivirusVerdict_Failure()},
								{BusinessRulesAntivirusVerdict.PasswordProtected, resourceProvider.GetString_AntivirusVerdict_PasswordProtected()},
								{BusinessRulesAntivirusVerdict.TimedOut, resourceProvider.GetString_Backup_TimedOut()},
								{BusinessRulesAntivirusVerdict.LicenseViolation, resourceProvider.GetString_AntivirusVerdict_LicenseViolation()},
								{BusinessRulesAntivirusVerdict.AttachmentFilteringVerdict, resourceProvider.GetString_Statistics_Antivirus_AttachmentFiltering()},
								{BusinessRulesAntivirusVerdict.KsnVerdict, resourceProvider.GetString_Backup_Infected()}
							};

			return dictionary;
		}
	}
}
