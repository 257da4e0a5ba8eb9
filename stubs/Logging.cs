// Stands in for the maker's logging library (Enterprise.Common.Logging and Enterprise.Logging): the
// component logger, the CSV data logger, the execution context and the reactive event publisher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Logging.CsvFileLogger;

namespace Enterprise.Common.Logging
{
    public enum EventSeverity
    {
        Verbose,
        Information,
        Warning,
        Error
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventSeverityAttribute : Attribute
    {
        public EventSeverityAttribute(EventSeverity severity)
        {
            Severity = severity;
        }

        public EventSeverity Severity { get; }
    }

    public interface IComponentLogger
    {
        void WriteVerbose(string text);

        void WriteInformation(string text);

        void WriteError(string text);

        void Write(EventSeverity severity, string text);
    }

    /// <summary>
    /// Writes events of one enum; an event's severity comes from its [EventSeverity] attribute,
    /// Information when it has none.
    /// </summary>
    public interface IComponentLogger<in TEvent> : IComponentLogger
    {
        void Write(TEvent eventType);

        void Write(string text, TEvent eventType);
    }

    public interface IComponentIdAwareComponentLogger : IComponentLogger
    {
    }

    public interface ISupportInformationLogger
    {
        void Log(string text);
    }

    public interface ICsvDataLogger<in T>
    {
        void Write(T row);
    }

    /// <summary>
    /// Writes one line per entry to a text writer (the console, or a file opened with AutoFlush).
    /// Each line carries the execution context set for the flow that writes it.
    /// </summary>
    public class ComponentLogger : IComponentIdAwareComponentLogger, ISupportInformationLogger, IExecutionContextSetter
    {
        private static readonly AsyncLocal<string> CurrentExecutionContext = new AsyncLocal<string>();

        private readonly TextWriter _writer;

        public ComponentLogger(TextWriter writer)
        {
            _writer = writer;
        }

        public void WriteVerbose(string text)
        {
            Write(EventSeverity.Verbose, text);
        }

        public void WriteInformation(string text)
        {
            Write(EventSeverity.Information, text);
        }

        public void WriteError(string text)
        {
            Write(EventSeverity.Error, text);
        }

        public void Write(EventSeverity severity, string text)
        {
            var context = CurrentExecutionContext.Value == null ? string.Empty : " [" + CurrentExecutionContext.Value + "]";
            lock (_writer)
            {
                _writer.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {severity}{context} {text}");
                _writer.Flush();
            }
        }

        public void Log(string text)
        {
            WriteInformation(text);
        }

        public void SetExecutionContext(string executionContext)
        {
            CurrentExecutionContext.Value = executionContext;
        }
    }

    public sealed class ComponentLogger<TEvent> : ComponentLogger, IComponentLogger<TEvent>
    {
        public ComponentLogger(TextWriter writer)
            : base(writer)
        {
        }

        public void Write(TEvent eventType)
        {
            Write(GetSeverity(eventType), eventType.ToString());
        }

        public void Write(string text, TEvent eventType)
        {
            Write(GetSeverity(eventType), eventType + ": " + text);
        }

        private static EventSeverity GetSeverity(TEvent eventType)
        {
            return typeof(TEvent).GetField(eventType.ToString())?.GetCustomAttribute<EventSeverityAttribute>()?.Severity ?? EventSeverity.Information;
        }
    }

    /// <summary>
    /// Appends rows to a CSV file: the [CsvColumn] captions in SortOrder once, when the file is new,
    /// then one row per Write.
    /// </summary>
    public sealed class CsvDataLogger<T> : ICsvDataLogger<T>
    {
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties()
            .Where(property => property.IsDefined(typeof(CsvColumnAttribute)))
            .OrderBy(property => property.GetCustomAttribute<CsvColumnAttribute>().SortOrder)
            .ToArray();

        private readonly string _path;

        public CsvDataLogger(string path)
        {
            _path = path;
        }

        public void Write(T row)
        {
            lock (Columns)
            {
                if (!File.Exists(_path))
                {
                    File.AppendAllText(_path, ToCsvLine(Columns.Select(column => column.GetCustomAttribute<CsvColumnAttribute>().Caption)));
                }

                File.AppendAllText(_path, ToCsvLine(Columns.Select(column => Convert.ToString(column.GetValue(row), CultureInfo.InvariantCulture))));
            }
        }

        private static string ToCsvLine(IEnumerable<string> values)
        {
            return string.Join(",", values.Select(value => value != null && value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value)) + Environment.NewLine;
        }
    }
}

namespace Enterprise.Common.Logging.ExecutionContext
{
    public interface IExecutionContextSetter
    {
        /// <summary>
        /// Names the current flow of work on the log lines that it writes from now on.
        /// </summary>
        void SetExecutionContext(string executionContext);
    }
}

namespace Enterprise.Common.Logging.Reactive
{
    public interface IReactiveEventPublisher<TEvent>
    {
        void Publish(TEvent eventType, object data);
    }

    public sealed class ReactiveEventPublisher<TEvent> : IReactiveEventPublisher<TEvent>
    {
        public event Action<TEvent, object> Published;

        public void Publish(TEvent eventType, object data)
        {
            Published?.Invoke(eventType, data);
        }
    }
}

namespace Enterprise.Logging.CsvFileLogger
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CsvColumnAttribute : Attribute
    {
        public int SortOrder { get; set; }
        public string Caption { get; set; }
    }
}
