/*
 * Opens one append-mode file and gives every logger it creates that writer, one shared lock and
 * the minimum level; Dispose closes the writer under that lock.
 */
using System.Text;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Logging;

/// <summary>Structured JSON-Lines file logging (NDJSON), one entry per line.</summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly StreamWriter writer;
    private readonly LogLevel minLevel;
    private readonly object sync = new();

    public FileLoggerProvider(string path, LogLevel minLevel = LogLevel.Information)
    {
        this.minLevel = minLevel;
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // No byte-order mark, so appended lines stay plain JSON; AutoFlush writes each line at
        // once; ReadWrite sharing lets others open the file meanwhile.
        writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false))
        {
            AutoFlush = true,
        };
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, writer, sync, minLevel);

    public void Dispose()
    {
        lock (sync)
        {
            writer.Dispose();
        }
    }
}
