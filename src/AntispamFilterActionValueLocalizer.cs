/*
 * Maps each FilterAction value to the localized antispam notification text for a passed, blocked
 * or deleted message, reading each string from the resource provider injected at construction.
 */
using Enterprise.Common;
using Enterprise.Common.Localizing;
using InterceptorContext;

namespace BusinessRules.Scanning
{
	public sealed class AntispamFilterActionValueLocalizer: IEnumValueLocalizer<FilterAction>
	{
		public AntispamFilterActionValueLocalizer(IResourceProvider resourceProvider)
		{
			_resourceProvider = resourceProvider;
		}

		public string GetLocalizedString(FilterAction enumerationValue)
		{
			switch (enumerationValue)
			{
				case FilterAction.Pass:
					return _resourceProvider.GetString_Antispam_Notification_MessagePassed();
				case FilterAction.Block:
					return _resourceProvider.GetString_Antispam_Notification_MessageBlocked();
				case FilterAction.Delete:
					return _resourceProvider.GetString_Antispam_Notification_MessageDeleted();
				default:
					// Any value outside Pass, Block and Delete, including a later enum member,
					// throws instead of returning an empty or default text.
					throw new InvalidEnumValueException(enumerationValue);
			}
		}

		private readonly IResourceProvider _resourceProvider;
	}
}
