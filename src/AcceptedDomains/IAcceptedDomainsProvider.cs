/*
 * Contract for classifying addresses as internal and reading an accepted domain name.
 */
namespace BusinessRules.Scanning.AcceptedDomains
{
    public interface IAcceptedDomainsProvider
    {
        bool IsAddressInternal(string address);

        string GetFirstAcceptedDomainName();
    }
}
