/*
 * Holds the server settings from RpcInfo.GetServerSettingsAsync as nullable init-only values, so
 * any setting not set reads as null rather than a default such as zero or false.
 */
namespace Greyhound.Mcp.GreyhoundLib.Info;

public sealed class RpcServerSettings
{
    public string? CountryPrefix { get; init; }
    public int? ElementsPerPage { get; init; }
    public int? ElementsPerList { get; init; }
    public int? EventsPerPage { get; init; }
    public int? EventsPerDay { get; init; }
    public int? MaxSearchResults { get; init; }
    public bool? UseItemCount { get; init; }
    public bool? AllowDelete { get; init; }
    public string? CurrencyCode { get; init; }
}
