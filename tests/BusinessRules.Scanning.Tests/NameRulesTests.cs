/*
 * Checks two string extensions. IsSystemAddress recognizes Exchange system-mailbox local parts
 * followed by an id, and TypeNameNormalize keeps only the text before the first underscore.
 */
using BusinessRules.Scanning;
using Xunit;

namespace BusinessRules.Scanning.Tests
{
    public class NameRulesTests
    {
        [Theory]
        [InlineData("HealthMailbox0123456789abcdef0123456789abcdef@corp.com", true)]
        [InlineData("SystemMailbox{bb558c35-97f1-4cb9-8ff7-d53741dc928c}@corp.com", true)]
        [InlineData("DiscoverySearchMailbox{D919BA05-46A6-415f-80AD-7E09334BB852}@corp.com", true)]
        [InlineData("FederatedEmail.4c1f4d8b-8179-4148-93bf-00a95fa1e042@corp.com", true)]
        [InlineData("Migration.8bd424d8-e2ff-45e4-b053-904a3fb48ded@corp.com", true)]
        [InlineData("HealthMailbox@corp.com", false)]
        [InlineData("alice@corp.com", false)]
        public void IsSystemAddress_KnowsTheSystemMailboxes(string address, bool expected)
        {
            Assert.Equal(expected, address.IsSystemAddress());
        }

        [Theory]
        [InlineData("MessageProcessingInitialPreprocessFilter_7", "MessageProcessingInitialPreprocessFilter")]
        [InlineData("A_B_3", "A")]
        [InlineData("PlainName", "PlainName")]
        public void TypeNameNormalize_CutsAtTheFirstUnderscore(string typeName, string expected)
        {
            Assert.Equal(expected, typeName.TypeNameNormalize());
        }
    }
}
