using System.Collections.Generic;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Logging;
using Enterprise.Common.Text;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    /// <summary>
    /// Represents message handler which skips message if all message recipient are in the specific phrase list.
    /// </summary>
    /// <typeparam name="TMessage">The concrete message type.</typeparam>
    public abstract class RecipientAddressBasedFilter<TMessage> : PreprocessFilter<TMessage> where TMessage : IMessage
    {
        #region Fields

        private readonly IComponentLogger _logger;
        private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
        private readonly string _interceptorStatusHeaderName;

        /// <summary>
        /// Volatile so a list swapped in by SetRecipientAddressWhiteList is seen by scanning
        /// threads without locking; starts as a matcher built with no patterns.
        /// </summary>
        private volatile WildcardSequenceMatcher _emailMatcher = new WildcardSequenceMatcher();

        #endregion
        #region Constructors

        protected RecipientAddressBasedFilter(
            IFilterLogger<TMessage> filterlogger,
            IComponentLogger logger,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            string interceptorStatusHeaderName)
            : base(filterlogger)
        {
            _logger = logger;
            _reactiveTestsLogger = reactiveTestsLogger;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Determines whether the current set of parameters can process the message.
        /// </summary>
        /// <param name="message">The message to be checked.</param>
        /// <returns>True if CanProcess otherwise False.</returns>
        protected sealed override bool MustMessageBeSkipped(TMessage message)
        {
            var areAllRecipientsWhiteListed = AreAllRecipientsWhiteListed(message);
            if (areAllRecipientsWhiteListed)
            {
                _reactiveTestsLogger.Write(MessageFilterEvents.WhiteListSkipped);

                var logMessage = string.Format("The message with {0} was skipped because all of its recipients are in the whitelist.",
                                               string.IsNullOrEmpty(message.Subject)
                                                   ? "no subject"
                                                   : "subject '" + message.Subject + "'");
                _logger.WriteInformation(logMessage);
            }
            // True tells the preprocess chain to skip scanning this message.
            return areAllRecipientsWhiteListed;
        }

        protected virtual bool AreAllRecipientsWhiteListed(TMessage message)
        {
            // Whether a message with no recipients counts as all matched depends on AllMatched.
            return _emailMatcher.AllMatched(message.GetAllRecipientEmailAddresses());
        }

        /// <summary>
        /// Updates the message properties to match the filter status.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void UpdateProperties(TMessage message)
        {
            // Marks the skipped message with the whitelist status under the configured header
            // name.
            message.AddHeaders(
                new MessageHeader
                {
                    Name = _interceptorStatusHeaderName,
                    Value = InterceptorStatus.WhiteList.TryGet()
                });
        }


        /// <summary>
        /// Sets the recipients white list.
        /// </summary>
        /// <param name="regexStrings">The regex strings.</param>
        protected void SetRecipientAddressWhiteList(IEnumerable<string> regexStrings)
        {
            // Replaces the whole matcher in one reference assignment, so readers see either the
            // old list or the new one, never a mix.
            _emailMatcher = new WildcardSequenceMatcher(regexStrings);
        }

        #endregion
    }
}
