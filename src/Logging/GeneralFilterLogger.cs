/*
 * Records a message that a filter skipped: WriteMessage builds a CSV row marked Skipped with zero
 * duration, the current UTC time and the handler name, lets a subclass add fields through
 * SetScanningLoggerMessageProperties, writes the row, then writes a support note naming the
 * handler.
 */
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    public class GeneralFilterLogger<TMessage> : IFilterLogger<TMessage>
        where TMessage : IMessage
    {
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly ICsvDataLogger<ScanningLoggerMessage> _csvDataLogger;
        private readonly ISupportInformationLogger _informationLogger;

        public GeneralFilterLogger(ICurrentTimeProvider currentTimeProvider,
            ICsvDataLogger<ScanningLoggerMessage> csvDataLogger, 
            ISupportInformationLogger informationLogger)
        {
            _currentTimeProvider = currentTimeProvider;
            _csvDataLogger = csvDataLogger;
            _informationLogger = informationLogger;
        }

        public void WriteMessage(TMessage message, string handlerName)
        {
            var loggerMessage = new ScanningLoggerMessage(message)
            {
                ActionPerformed = "Skipped",
                ScanningTime = TimeFormattingUtils.FormatScanDurationForCsvLog(System.TimeSpan.Zero),
                ProcessingUtcTime = TimeFormattingUtils.GetIncidentUtcTime(_currentTimeProvider),
                HandlerName = handlerName
            };
            // The hook runs after the fixed fields are set and before the write, so a subclass can
            // fill or overwrite any field of the row.
            SetScanningLoggerMessageProperties(loggerMessage, message);

            _csvDataLogger.Write(loggerMessage);

            _informationLogger.Log("Message skipped by filter " + handlerName);

        }

        /// <summary>
        /// The base hook adds nothing, leaving Type and the verdict columns at their defaults.
        /// </summary>
        protected virtual void SetScanningLoggerMessageProperties(ScanningLoggerMessage loggerMessage, TMessage scanningMessage)
        {
            
        }
    }   
}
