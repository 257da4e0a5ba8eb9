/*
 * Extension method that reports whether an integer is a defined BusinessRulesAntivirusVerdict
 * value whose enum member is not marked obsolete.
 */
using System;

using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Helpers.FlaggedEnum;
using Enterprise.Common.Utilities;

namespace BusinessRules.Scanning
{
	public static class BusinessRulesAntivirusVerdictValueValidator
	{
		public static bool IsKnownAntivirusVerdict(this int value)
		{
			return MemoizedIsKnownVerdict(value);
		}

		/// <summary>
		/// Memoize caches the result for each integer, so the reflection-based enum and attribute
		/// checks run once per distinct value.
		/// </summary>
		private static readonly Func<int, bool> MemoizedIsKnownVerdict = ((Func<int, bool>)(verdict =>
			Enum.IsDefined(typeof(BusinessRulesAntivirusVerdict), verdict)
			&& !EnumAttributeHelper.EnumValueIsObsolete(EnumExtensions.GetValue<BusinessRulesAntivirusVerdict>(verdict)))
			).Memoize();
	}
}
