/*
 * Immutable record that bundles the inputs for creating a communication item; callers must supply
 * Kind, Subject and Group, and every other member has a default.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Group, Topic, User and Template are typed as object, so they accept any value; Priority defaults
/// to "normal", Waiting and Draft default to false, and the rest default to null.
/// </summary>
public sealed record CreateCommunicationItemRequest(
    string Kind,
    string Subject,
    object Group,
    string? BodyText = null,
    string? BodyHtml = null,
    IReadOnlyList<string>? Recipients = null,
    object? Topic = null,
    object? User = null,
    string? Priority = "normal",
    long? ReplyToItemId = null,
    bool Waiting = false,
    bool Draft = false,
    object? Template = null,
    IReadOnlyList<string>? AttachmentPaths = null,
    IReadOnlyDictionary<string, string>? UserFields = null,
    string? Direction = null,
    string? Sender = null);
