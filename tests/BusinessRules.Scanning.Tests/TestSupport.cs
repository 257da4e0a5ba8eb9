using System;
using System.IO;
using Enterprise.Common;

namespace BusinessRules.Scanning.Tests
{
    /// <summary>
    /// A new folder under the temporary path, deleted with everything in it on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = Directory.CreateTempSubdirectory("security-tests-").FullName;
        }

        public string Path { get; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// A clock that stands where the test puts it.
    /// </summary>
    internal sealed class FixedTime : ICurrentTimeProvider
    {
        public DateTime Now { get; set; } = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);

        public DateTime GetCurrentUtcTime()
        {
            return Now;
        }
    }
}
