/*
 * Scans a message for the given keywords under the supplied settings.
 */
namespace BusinessRules.Scanning.Keywords
{
    using Enterprise.Common;

    public interface IKeywordsScanner
    {
        KeywordsScanResult Scan(MessageToScan message, string[] keywords, KeywordsScanSettings settings);
    }
}
