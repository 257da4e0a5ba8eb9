/*
 * Runs a function and returns its result through a deadlock-watching wrapper.
 */
namespace BusinessRules.Scanning
{
    using System;

    using Enterprise.Configuration;
    using Enterprise.Logging;

    public interface IDeadlockWatcher
    {
        T Execute<T>(Func<T> execute);
    }
}
