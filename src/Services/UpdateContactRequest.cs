namespace Greyhound.Mcp.Services;

/// <summary>
/// Request for partial contact updates. All fields besides the contact id are optional,
/// and explicitly named clear fields are listed in ClearFields.
/// </summary>
public sealed record UpdateContactRequest(
    long ContactId,
    object? Group = null,
    string? Firstname = null,
    string? Lastname = null,
    string? Company = null,
    string? Salutation = null,
    string? Title = null,
    string? Birthday = null,
    string? Url = null,
    IReadOnlyList<ContactChannelInput>? Emails = null,
    IReadOnlyList<ContactChannelInput>? Phones = null,
    IReadOnlyList<ContactChannelInput>? MobileNumbers = null,
    IReadOnlyList<ContactChannelInput>? Faxes = null,
    IReadOnlyList<ContactAddressInput>? Addresses = null,
    IReadOnlyList<string>? ClearFields = null);
