// Stands in for the maker's common library (Enterprise.Common and its helper namespaces): time,
// timers, exception handling, collection, enum, text and stream helpers used by the scanning rules.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Common.Utilities;

namespace Enterprise.Common
{
    public interface ICurrentTimeProvider
    {
        DateTime GetCurrentUtcTime();
    }

    public sealed class CurrentTimeProvider : ICurrentTimeProvider
    {
        public DateTime GetCurrentUtcTime()
        {
            return DateTime.UtcNow;
        }
    }

    public sealed class CountdownTimer
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly TimeSpan _timeout;

        public CountdownTimer(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public bool IsElapsed => _stopwatch.Elapsed >= _timeout;
    }

    public static class ExceptionHandling
    {
        /// <summary>
        /// Hands an exception to the handler, except the critical ones that leave the process in an
        /// unknown state: those propagate.
        /// </summary>
        public static T CriticalExceptionSafeHandle<T>(Func<T> action, Func<Exception, T> handler)
        {
            try
            {
                return action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException || exception is StackOverflowException || exception is AccessViolationException))
            {
                return handler(exception);
            }
        }
    }

    /// <summary>
    /// Overrides that support sets on a server through environment variables.
    /// </summary>
    public static class SpecialBehaviourInfoProvider
    {
        public const string KeywordTimeoutVariable = "SECURITY_KEYWORD_TIMEOUT_MS";

        public static bool IsKeywordTimeoutOverriden()
        {
            return int.TryParse(Environment.GetEnvironmentVariable(KeywordTimeoutVariable), out _);
        }

        public static TimeSpan KeywordTimeout()
        {
            return TimeSpan.FromMilliseconds(int.Parse(Environment.GetEnvironmentVariable(KeywordTimeoutVariable)));
        }
    }

    public sealed class InvalidEnumValueException : Exception
    {
        public InvalidEnumValueException(Enum value)
            : base($"Value {value} of {value.GetType().Name} is not valid here.")
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class NullIsOkAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NullIsOkForMembersAttribute : Attribute
    {
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// The value when SQL's datetime can hold it, else the default.
        /// </summary>
        public static DateTime GetSqlValidDateTimeOrDefault(this DateTime value, DateTime defaultValue)
        {
            return value >= SqlDateTime.MinValue.Value && value <= SqlDateTime.MaxValue.Value ? value : defaultValue;
        }
    }

    public static class StreamExtensions
    {
        public static string ConvertToString(this Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            using (var reader = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks, 1024, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Flushes the stream and moves it back to its start.
        /// </summary>
        public static void SetStreamToProcessingSuitableState(this Stream stream)
        {
            stream.Flush();
            stream.Position = 0;
        }
    }
}

namespace Enterprise.Common.Aop
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NotEmptyAttribute : Attribute
    {
    }
}

namespace Enterprise.Common.Kashell
{
    /// <summary>
    /// Result code of the scanning engine; the default, 0, is success.
    /// </summary>
    public struct KashellResult
    {
        public const int ProcessingFailed = -1;

        public KashellResult(int code)
        {
            Code = code;
        }

        public int Code { get; }

        public bool IsErroneous()
        {
            return Code != 0;
        }
    }
}

namespace Enterprise.Common.Collections
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static string JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        public static IEnumerable<T> GetEmptyIfNull<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}

namespace Enterprise.Common.ExtensionAlgorithms
{
    public sealed class ConcurrentMemoizer<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Lazy<TValue>> _values = new ConcurrentDictionary<TKey, Lazy<TValue>>();

        /// <summary>
        /// The factory runs once per key, also when threads ask at the same time.
        /// </summary>
        public TValue GetValue(TKey key, Func<TValue> factory)
        {
            return _values.GetOrAdd(key, _ => new Lazy<TValue>(factory)).Value;
        }
    }

    public static class MemoizationExtensions
    {
        public static Func<T, TResult> Memoize<T, TResult>(this Func<T, TResult> function)
        {
            var memoizer = new ConcurrentMemoizer<T, TResult>();
            return argument => memoizer.GetValue(argument, () => function(argument));
        }
    }
}

namespace Enterprise.Common.Helpers
{
    public sealed class OneToOneMapper<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _map = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            _map.Add(key, value);
        }

        public TValue Map(TKey key)
        {
            return _map[key];
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _map.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Enterprise.Common.Helpers.FlaggedEnum
{
    public static class EnumAttributeHelper
    {
        public static bool EnumValueIsObsolete(Enum value)
        {
            return value.GetType().GetField(value.ToString())?.IsDefined(typeof(ObsoleteEnumValueAttribute)) ?? false;
        }
    }
}

namespace Enterprise.Common.Utilities
{
    /// <summary>
    /// Marks an enum value that is kept only so stored numbers still have a name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ObsoleteEnumValueAttribute : Attribute
    {
    }

    public static class EnumExtensions
    {
        public static T GetValue<T>(int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }
    }

    public static class EnumDescription
    {
        /// <summary>
        /// The value's [Description] text, else its name.
        /// </summary>
        public static string TryGet(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }

    public static class TimeFormattingUtils
    {
        public static string FormatScanDurationForCsvLog(TimeSpan duration)
        {
            return duration.ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }

        public static string GetIncidentUtcTime(ICurrentTimeProvider currentTimeProvider)
        {
            return currentTimeProvider.GetCurrentUtcTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}

namespace Enterprise.Common.Text
{
    /// <summary>
    /// Matches strings against masks where '*' stands for any run of characters, ignoring case.
    /// </summary>
    public sealed class WildcardSequenceMatcher
    {
        private readonly string[] _masks;
        private readonly Regex _regex;

        public WildcardSequenceMatcher()
            : this(Enumerable.Empty<string>())
        {
        }

        public WildcardSequenceMatcher(IEnumerable<string> masks)
        {
            _masks = masks.ToArray();
            _regex = new Regex(
                "^(?:" + string.Join("|", _masks.Select(mask => Regex.Escape(mask).Replace(@"\*", ".*"))) + ")$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public bool IsMatched(string value)
        {
            return _masks.Length != 0 && _regex.IsMatch(value);
        }

        /// <summary>
        /// False when there are no values at all.
        /// </summary>
        public bool AllMatched(IEnumerable<string> values)
        {
            var valuesArray = values.ToArray();
            return valuesArray.Length != 0 && valuesArray.All(IsMatched);
        }

        /// <summary>
        /// The masks without wildcards, in the order given.
        /// </summary>
        public IEnumerable<string> GetExactStrings()
        {
            return _masks.Where(mask => !mask.Contains('*'));
        }
    }
}
