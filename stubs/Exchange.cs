// Host stand-ins for the Exchange server around the scanning rules: the server environment, the
// Exchange Management Shell and Active Directory (read from an LDIF file); and in-memory
// performance counters that the host can read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Enterprise.Common.Logging;
using Enterprise.Common.PerformanceCounters;

namespace Common
{
    public sealed class DagClusterInformation
    {
        public string Name { get; set; }
    }

    public interface IExchangeServerEnvironment
    {
        DagClusterInformation DagClusterInformation { get; }

        string CanonicalServerHostName { get; }
    }

    /// <summary>
    /// This host's name; the database availability group's name comes from the setting
    /// EXCHANGE_DAG_NAME (empty when unset).
    /// </summary>
    public sealed class ExchangeServerEnvironment : IExchangeServerEnvironment
    {
        public DagClusterInformation DagClusterInformation { get; } = new DagClusterInformation
        {
            Name = Environment.GetEnvironmentVariable("EXCHANGE_DAG_NAME") ?? string.Empty
        };

        public string CanonicalServerHostName { get; } = Dns.GetHostName();
    }
}

namespace Common.PowerShell
{
    public enum PowershellVersion
    {
        Implicit_1
    }

    /// <summary>
    /// Answers the one query that the scanning rules send, the transport service's replay
    /// directory, from the setting EXCHANGE_REPLAY_DIRECTORY (empty when unset).
    /// </summary>
    public sealed class ExchangePowerShellScript
    {
        private readonly IComponentLogger _logger;

        public ExchangePowerShellScript(IComponentLogger logger, PowershellVersion version)
        {
            _logger = logger;
        }

        public string Run(string script)
        {
            _logger.WriteVerbose("Running: " + script);
            if (!script.Contains("ReplayDirectoryPath"))
            {
                throw new NotSupportedException("The shell stand-in answers only the replay directory query: " + script);
            }

            return Environment.GetEnvironmentVariable("EXCHANGE_REPLAY_DIRECTORY") ?? string.Empty;
        }
    }
}

namespace Enterprise.Common.PerformanceCounters
{
    public sealed class CountingCounter
    {
        private long _value;

        public long Value => Interlocked.Read(ref _value);

        public void Increment()
        {
            Interlocked.Increment(ref _value);
        }

        /// <summary>
        /// Counts up now and down when the returned measure is disposed.
        /// </summary>
        public IDisposable Start()
        {
            Increment();
            return new Measure(() => Interlocked.Decrement(ref _value));
        }
    }

    public sealed class AverageTimeCounter
    {
        private readonly object _lock = new object();

        public long Count { get; private set; }
        public TimeSpan Total { get; private set; }

        public TimeSpan Average
        {
            get { lock (_lock) { return Count == 0 ? TimeSpan.Zero : Total / Count; } }
        }

        /// <summary>
        /// Adds the time until the returned measure is disposed.
        /// </summary>
        public IDisposable Start()
        {
            var stopwatch = Stopwatch.StartNew();
            return new Measure(() =>
            {
                lock (_lock)
                {
                    Count++;
                    Total += stopwatch.Elapsed;
                }
            });
        }
    }

    internal sealed class Measure : IDisposable
    {
        private Action _onDispose;

        public Measure(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }
}

namespace Common.PerformanceCounters
{
    public interface IPerformanceCounterRepository
    {
        CountingCounter ActiveScanningThreads { get; }
        AverageTimeCounter AverageScanningTime { get; }
        CountingCounter TotalScanned { get; }
        CountingCounter ScansPerSecond { get; }
    }

    public sealed class PerformanceCounterRepository : IPerformanceCounterRepository
    {
        public CountingCounter ActiveScanningThreads { get; } = new CountingCounter();
        public AverageTimeCounter AverageScanningTime { get; } = new AverageTimeCounter();
        public CountingCounter TotalScanned { get; } = new CountingCounter();

        /// <summary>
        /// The number of scans; the host turns it into a rate by reading it at intervals.
        /// </summary>
        public CountingCounter ScansPerSecond { get; } = new CountingCounter();
    }
}

namespace Enterprise.Common.ActiveDirectory
{
    public sealed class DistinguishedName
    {
        public DistinguishedName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string ToLdapPath()
        {
            return "LDAP://" + Name;
        }
    }

    public interface IActiveDirectoryConfigurationPartitionResolver
    {
        bool IsActiveDirectoryAvailable { get; }

        DistinguishedName ConfigurationPartition { get; }
    }

    public interface IDirectoryEntryFactory
    {
        IDirectoryEntry CreateDirectoryEntry(string path);
    }

    public interface IDirectoryEntry : IDisposable
    {
        /// <summary>
        /// The entries under this one that fit an equality filter "(attribute=value)", each with
        /// every value of the properties asked for.
        /// </summary>
        DirectorySearchResult Find(string filter, params string[] properties);
    }

    public sealed class DirectorySearchResult
    {
        public DirectorySearchResult(IReadOnlyList<DirectorySearchItem> items)
        {
            Items = items;
        }

        public IReadOnlyList<DirectorySearchItem> Items { get; }
    }

    public sealed class DirectorySearchItem
    {
        private readonly IDictionary<string, AdPropertyValue[]> _properties;

        public DirectorySearchItem(IDictionary<string, AdPropertyValue[]> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Every value of the property; none when the entry lacks it.
        /// </summary>
        public IEnumerable<AdPropertyValue> this[string property] =>
            _properties.TryGetValue(property, out var values) ? values : Enumerable.Empty<AdPropertyValue>();
    }

    public sealed class AdPropertyValue
    {
        private readonly string _value;

        public AdPropertyValue(string value)
        {
            _value = value;
        }

        public int GetInteger()
        {
            return int.Parse(_value);
        }

        public string GetString()
        {
            return _value;
        }
    }

    /// <summary>
    /// Active Directory as an LDIF file, read again at each CreateDirectoryEntry so that edits
    /// show at the next refresh. The directory is available while the file exists.
    /// </summary>
    public sealed class LdifDirectory : IActiveDirectoryConfigurationPartitionResolver, IDirectoryEntryFactory
    {
        private readonly string _ldifPath;

        public LdifDirectory(string ldifPath, string configurationPartition)
        {
            _ldifPath = ldifPath;
            ConfigurationPartition = new DistinguishedName(configurationPartition);
        }

        public bool IsActiveDirectoryAvailable => File.Exists(_ldifPath);

        public DistinguishedName ConfigurationPartition { get; }

        public IDirectoryEntry CreateDirectoryEntry(string path)
        {
            return new LdifDirectoryEntry(path.Substring("LDAP://".Length), ReadEntries(File.ReadAllLines(_ldifPath)));
        }

        /// <summary>
        /// Records are separated by blank lines; "name: value" lines, "name:: base64" lines, lines
        /// starting with a space continue the previous one, and '#' starts a comment.
        /// </summary>
        private static List<ILookup<string, string>> ReadEntries(string[] lines)
        {
            var entries = new List<ILookup<string, string>>();
            var attributes = new List<KeyValuePair<string, string>>();
            foreach (var line in lines.Append(string.Empty))
            {
                if (line.StartsWith(" ") && attributes.Count > 0)
                {
                    var last = attributes[attributes.Count - 1];
                    attributes[attributes.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + line.Substring(1));
                }
                else if (line.Trim().Length == 0)
                {
                    if (attributes.Count > 0)
                    {
                        entries.Add(attributes.Select(DecodeBase64).ToLookup(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase));
                    }

                    attributes = new List<KeyValuePair<string, string>>();
                }
                else if (!line.StartsWith("#"))
                {
                    var colon = line.IndexOf(':');
                    attributes.Add(new KeyValuePair<string, string>(line.Substring(0, colon), line.Substring(colon + 1)));
                }
            }

            return entries;
        }

        private static KeyValuePair<string, string> DecodeBase64(KeyValuePair<string, string> attribute)
        {
            return attribute.Value.StartsWith(":")
                ? new KeyValuePair<string, string>(attribute.Key, Encoding.UTF8.GetString(Convert.FromBase64String(attribute.Value.Substring(1).Trim())))
                : new KeyValuePair<string, string>(attribute.Key, attribute.Value.Trim());
        }

        private sealed class LdifDirectoryEntry : IDirectoryEntry
        {
            private readonly string _distinguishedName;
            private readonly List<ILookup<string, string>> _entries;

            public LdifDirectoryEntry(string distinguishedName, List<ILookup<string, string>> entries)
            {
                _distinguishedName = distinguishedName;
                _entries = entries;
            }

            public DirectorySearchResult Find(string filter, params string[] properties)
            {
                var condition = filter.Trim('(', ')').Split(new[] { '=' }, 2);
                var items = _entries
                    .Where(entry => entry["dn"].Any(name => name.EndsWith(_distinguishedName, StringComparison.OrdinalIgnoreCase)))
                    .Where(entry => entry[condition[0]].Contains(condition[1], StringComparer.OrdinalIgnoreCase))
                    .Select(entry => new DirectorySearchItem(properties.ToDictionary(
                        property => property,
                        property => entry[property].Select(value => new AdPropertyValue(value)).ToArray())))
                    .ToList();

                return new DirectorySearchResult(items);
            }

            public void Dispose()
            {
            }
        }
    }
}
