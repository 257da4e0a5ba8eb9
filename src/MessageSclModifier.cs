/*
 * Raises the spam confidence level stored on a transport message to the level computed by its scan
 * context, but never lowers it.
 */
using BusinessRules.Scanning.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning
{
	public sealed class MessageSclModifier<TScanResult>
	{
		public void ModifyMessageScl(IMessageScanContext<ITransportMessage, TScanResult> messageScanContext, bool ignoreExchangeNonSpamLevel = false)
		{
			var newScl = messageScanContext.GetSpamConfidenceLevel();
			var scl = messageScanContext.Message.GetScl();
			// Example: computed 5 against stored 7 leaves it unchanged. Against stored -1, it is
			// also left unchanged unless ignoreExchangeNonSpamLevel is true.
			if (newScl <= scl || scl == -1 && !ignoreExchangeNonSpamLevel)
			{
				return;
			}
			
			messageScanContext.Message.SetScl(newScl);
		}
	}
}
