/*
 * Read view of one message's scan: the message, its result, original store object, timing and
 * verdict. Only FilterAction and WasBackuped can be set, so later steps record decisions there.
 */
namespace BusinessRules.Scanning
{
    using System;

    using Enterprise.ObjectStore;

    using InterceptorContext;

    public interface IMessageScanContext<out TMessage, out TScanResult>
        where TMessage : class
    {
        TMessage Message { get; }

        TScanResult ScanResult { get; }

        IStoreObject OriginalStoreObject { get; }

        FilterAction FilterAction { get; set; }

        bool WasBackuped { get; set; }

        TimeSpan ScanningTime { get; }

        string OriginalSubject { get; }

        string VerdictName { get; }

        int GetSpamConfidenceLevel();
    }
}
