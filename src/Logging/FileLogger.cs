/*
 * Writes each enabled log call as one JSON object per line to a writer shared with other loggers.
 * Log filters by level, CreateEntry builds the fields, and WriteEntry serializes them while
 * holding a lock object passed in by the creator, so loggers sharing that object never interleave
 * lines.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Logging;

public class FileLogger : ILogger
{
    private readonly string _categoryName;
    private readonly StreamWriter _writer;
    private readonly object _sync;
    private readonly LogLevel _minLevel;

    public FileLogger(string categoryName, StreamWriter writer, object sync, LogLevel minLevel)
    {
        _categoryName = categoryName;
        _writer = writer;
        _sync = sync;
        _minLevel = minLevel;
    }

    /// <summary>
    /// Scopes are accepted but never recorded; every call returns the same no-op disposable.
    /// </summary>
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => NullScope.Instance;

    /// <summary>
    /// None is never enabled, so a minimum of None silences everything; with a minimum of
    /// Information, Debug is dropped and Warning passes.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= _minLevel;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }
        WriteEntry(CreateEntry(logLevel, eventId, state, exception, formatter));
    }

    /// <summary>NDJSON entry: timestamp, level, category, message, event identity, and exception type+stack.</summary>
    private Dictionary<string, object> CreateEntry<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        var entry = new Dictionary<string, object>
        {
            ["timestamp"] = DateTimeOffset.UtcNow,
            ["level"] = logLevel.ToString(),
            ["category"] = _categoryName,
            ["event_id"] = eventId.Id,
            ["message"] = formatter(state, exception),
        };

        // Blank or whitespace names add no event_name key at all.
        if (!string.IsNullOrWhiteSpace(eventId.Name))
        {
            entry["event_name"] = eventId.Name!;
        }

        if (exception is not null)
        {
            // FullName can be null for some types, so the short name is the fallback.
            entry["exception_type"] = exception.GetType().FullName ?? exception.GetType().Name;
            entry["exception"] = exception.ToString();
        }

        return entry;
    }

    private void WriteEntry(Dictionary<string, object> entry)
    {
        // The same lock guards the provider's Dispose, so a write cannot run while the writer is
        // being closed.
        lock (_sync)
        {
            _writer.WriteLine(JsonSerializer.Serialize(entry));
        }
    }

    private sealed class NullScope : IDisposable
    {
        public static NullScope Instance { get; } = new();

        public void Dispose()
        {
        }
    }
}
