namespace Greyhound.Mcp.Services;

/// <summary>
/// Request used to create a contact with Group, names, metadata, and optional
/// person-scoped channels/addresses. The Group is passed as an untyped value.
/// </summary>
public sealed record CreateContactRequest(
    object Group,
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
    IReadOnlyList<ContactAddressInput>? Addresses = null);
