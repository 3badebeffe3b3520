/*
 * Converts between server second counts and DateTimeOffset. The server's seconds are treated as
 * wall-clock time in a zone, local by default, rather than as true UTC. The two methods invert
 * each other except for times that are ambiguous or skipped in that zone.
 */
namespace Greyhound.Mcp.Enrichment;

public static class ServerTimestamps
{
    public static DateTimeOffset FromServerSeconds(long seconds, TimeZoneInfo? zone = null)
    {
        zone ??= TimeZoneInfo.Local;
        var wall = DateTime.SpecifyKind(
            DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime, DateTimeKind.Unspecified);
        return new DateTimeOffset(wall, zone.GetUtcOffset(wall));
    }

    public static long ToServerSeconds(DateTimeOffset value, TimeZoneInfo? zone = null)
    {
        zone ??= TimeZoneInfo.Local;
        var wall = TimeZoneInfo.ConvertTime(value, zone).DateTime;
        return new DateTimeOffset(wall, TimeSpan.Zero).ToUnixTimeSeconds();
    }
}
