/*
 * Logs the consistency state of the bases each time a new update status is assigned; reading
 * UpdateStatus throws, and the tracked state starts as consistent.
 */
using Enterprise.Common.Logging;
using Enterprise.Configuration.Subsets.Updates;

namespace BusinessRules.Scanning.Logging
{
    public sealed class BasesConsistencyLogger<TUpdateStatus> where TUpdateStatus : class, IUpdateStatus
    {
        private readonly IComponentLogger _logger;
        private bool _isConsistent = true;

        public BasesConsistencyLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public TUpdateStatus UpdateStatus
        {
            get { throw new System.NotSupportedException(); }
            set { LogConsistency(value); }
        }

        private void LogConsistency(IUpdateStatus updateStatus)
        {
            // Information is written only on a change back to consistent, while an error is
            // written on every inconsistent assignment: statuses false, false, true give two
            // errors and then one information entry.
            if (_isConsistent != updateStatus.IsConsistent)
            {
                _isConsistent = updateStatus.IsConsistent;

                if (_isConsistent)
                {
                    _logger.WriteInformation("Bases are updated to consistent state");
                }
            }

            if (!_isConsistent)
            {
                _logger.WriteError("Bases are not consistent");
            }
        }
    }   
}
