/*
 * Possible outcomes of a keyword scan, including error and timeout.
 */
namespace BusinessRules.Scanning.Keywords
{
    public enum KeywordsScanVerdict
    {
        Clean,

        Detected,

        Error,

        Timeout
    }
}
