namespace Greyhound.Mcp.Services;

/// <summary>
/// One phone number or email address sent from the outside at
/// save_contact.
/// </summary>
public sealed record ContactChannelInput(string Value, string? Category = "none", bool Preferred = false);

/// <summary>
/// One postal address sent from the outside at save_contact.
/// </summary>
public sealed record ContactAddressInput(
    string? Street = null,
    string? HouseNumber = null,
    string? PostalCode = null,
    string? City = null,
    string? State = null,
    string? Country = null,
    string? Supplement = null,
    string? Category = "none",
    bool Preferred = false);
