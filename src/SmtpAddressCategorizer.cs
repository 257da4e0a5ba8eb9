/*
 * Recognizes Exchange system mailbox addresses. It tests an address against a fixed set of
 * anchored, case-insensitive compiled patterns, each of which requires a mailbox-name prefix and
 * form followed by '@' and any domain.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace BusinessRules.Scanning
{
    public static class SmtpAddressCategorizer
    {
        #region SystemMailboxes

        private static readonly Regex[] SystemMailboxes =
            new[]
            {
                //
                // Exchange System Mailboxes
                //

                // HealthMailbox
                new Regex(@"^HealthMailbox[0-9a-f]{32}@.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled),

                // System Mailbox
                new Regex(@"^SystemMailbox\{.{36}\}@.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled),

                // Discovery Search Mailbox
                new Regex(
                    @"^DiscoverySearchMailbox\{.{36}\}@.*$",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled),

                //
                // Exchange Online Federated Delegation Mailbox
                //
                // https://technet.microsoft.com/en-us/library/dn677361(v=exchg.150).aspx
                new Regex(
                    @"^FederatedEmail\.[-0-9a-f]{36}@.*$",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled),

                //
                // Exchange Migration Discovery Mailboxes
                //
                // The format is: Migration.8bd424d8-e2ff-45e4-b053-904a3fb48ded@domain.com
                new Regex(@"^Migration\.[-0-9a-f]{36}@.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled)
            };

        #endregion

        #region Public Methods

        public static bool IsSystemAddress(this string address)
        {
            // True if any pattern matches. A null address throws ArgumentNullException from
            // Regex.IsMatch.
            return SystemMailboxes.Any(systemMailbox => systemMailbox.IsMatch(address));
        }

        #endregion
    }
}
