/*
 * Filter logger for IVsapiMessage that records whether the skipped item was a message body or an
 * attachment.
 */
using Common;
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    public sealed class VsapiFilterLogger : GeneralFilterLogger<IVsapiMessage>
    {
        public VsapiFilterLogger(ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvDataLogger, ISupportInformationLogger informationLogger)
            : base(currentTimeProvider, csvDataLogger, informationLogger)
        {
        }

        protected override void SetScanningLoggerMessageProperties(ScanningLoggerMessage loggerMessage, IVsapiMessage scanningMessage)
        {
            // The row's Type column comes from the part type, set inside WriteMessage before the
            // CSV write.
            loggerMessage.Type = GetMessageType(scanningMessage.PartType);
        }

        private ScanningObjectType GetMessageType(MessagePartType partType)
        {
            switch (partType)
            {
                case MessagePartType.Body:
                    return ScanningObjectType.Body;
                case MessagePartType.Attachment:
                    return ScanningObjectType.Attachment;
                // Any part type other than Body or Attachment throws, so neither the CSV row nor
                // the support note is written for that message.
                default:
                    throw new InvalidEnumValueException(partType);
            }
        }
    }
}
