// Stands in for the maker's failure reporting: crash dumps through Microsoft.Diagnostics.NETCore.Client
// (Enterprise.Common.PostMortemDebugging), and host stand-ins for the failure event store and the
// failure statistics service (Enterprise.Common.Ksn), which write a line each to a local log file.
using System;
using System.IO;
using Enterprise.Common.Logging;
using Enterprise.Eka.Interfaces.ZufLight;
using Microsoft.Diagnostics.NETCore.Client;

namespace Enterprise.Eka.Interfaces.ZufLight
{
    public enum FailedComponentId
    {
        ApplicationAnalyzer
    }

    public enum FailureKind
    {
        Deadlock
    }
}

namespace Enterprise.Common.PostMortemDebugging
{
    public interface ICrashDumpCreator
    {
        void CreateDumpForProcess(int processId, bool withHeap, string reason);
    }

    public interface IProcessFailureEventSaver
    {
        void SaveFailureEvent();
    }

    /// <summary>
    /// Writes &lt;process id&gt;_&lt;UTC time&gt;.dmp into a folder.
    /// </summary>
    public sealed class CrashDumpCreator : ICrashDumpCreator
    {
        private readonly string _folder;
        private readonly IComponentLogger _logger;

        public CrashDumpCreator(string folder, IComponentLogger logger)
        {
            _folder = folder;
            _logger = logger;
        }

        public void CreateDumpForProcess(int processId, bool withHeap, string reason)
        {
            Directory.CreateDirectory(_folder);
            var path = Path.Combine(_folder, $"{processId}_{DateTime.UtcNow:yyyyMMddHHmmss}.dmp");
            new DiagnosticsClient(processId).WriteDump(withHeap ? DumpType.WithHeap : DumpType.Normal, path);
            _logger.WriteError($"Dump {path} written: {reason}");
        }
    }
}

namespace Enterprise.Common.Ksn
{
    public interface IServiceSideFailureStatisticsSender
    {
        void SendStatistics(FailedComponentId componentId, FailureKind failureKind, string details);
    }

    /// <summary>
    /// The failure event store and the statistics service, as lines appended to a local file.
    /// </summary>
    public sealed class FailureLog : IServiceSideFailureStatisticsSender, PostMortemDebugging.IProcessFailureEventSaver
    {
        private readonly string _path;

        public FailureLog(string path)
        {
            _path = path;
        }

        public void SendStatistics(FailedComponentId componentId, FailureKind failureKind, string details)
        {
            Append($"Failure statistics: {componentId} {failureKind} {details}");
        }

        public void SaveFailureEvent()
        {
            Append("Process failure event saved");
        }

        private void Append(string line)
        {
            File.AppendAllText(_path, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
        }
    }
}
