/*
 * Integer bounds for the spam confidence level, from 0 up to 9.
 */
namespace BusinessRules.Scanning
{
	public sealed class SclConstants
	{
		public const int MaxSpamConfidenceLevel = 9;
		public const int NotSpamConfidenceLevel = 0;
	}
}
