/*
 * Base for preprocess filters that skip a message whenever the update status reported by the
 * derived class is not consistent.
 */
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Configuration.Subsets.Updates;
using InterceptorContext;

namespace BusinessRules.Scanning
{
	public abstract class BasesStatusBasedFilter<TMessage> : PreprocessFilter<TMessage> where TMessage: IMessage
	{
		protected BasesStatusBasedFilter(
			IFilterLogger<TMessage> filterlogger,
			string interceptorStatusHeaderName) : base(filterlogger)

		{
			InterceptorStatusHeaderName = interceptorStatusHeaderName;
		}

		protected string InterceptorStatusHeaderName { get; private set; }

		protected override bool MustMessageBeSkipped(TMessage message)
		{
			// A status with IsConsistent false makes the filter skip the message; the status is
			// fetched again on every call.
			return !GetUpdateStatus().IsConsistent;
		}

		protected abstract IUpdateStatus GetUpdateStatus();
	}
}
