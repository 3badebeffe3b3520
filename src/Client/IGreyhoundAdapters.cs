using Greyhound.Mcp.GreyhoundLib.Categories;
using Greyhound.Mcp.GreyhoundLib.Colors;
using Greyhound.Mcp.GreyhoundLib.Filters;
using Greyhound.Mcp.GreyhoundLib.Groups;
using Greyhound.Mcp.GreyhoundLib.Info;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.GreyhoundLib.Signatures;
using Greyhound.Mcp.GreyhoundLib.Templates;
using Greyhound.Mcp.GreyhoundLib.TextBlocks;
using Greyhound.Mcp.GreyhoundLib.Topics;
using Greyhound.Mcp.GreyhoundLib.UserFields;
using Greyhound.Mcp.GreyhoundLib.Users;

namespace Greyhound.Mcp.Client;

/// <summary>
/// Narrow Client capability consumed by read-endpoint tools.
/// </summary>
public interface IRawReadEndpointClient
{
    /// <summary>
    /// Member names and types repeat across these interfaces, so one class can satisfy all of them
    /// with a single public property each. Keep them identical.
    /// </summary>
    RpcItems Item { get; }
    RpcInfo Info { get; }
    RpcUsers User { get; }
}

/// <summary>
/// Narrow Client capability consumed by item-content tools (reply/forward/compose/edit text).
/// </summary>
public interface IItemContentClient
{
    /// <summary>
    /// Several interfaces share this Item-only shape, yet they are distinct types and not
    /// convertible to one another.
    /// </summary>
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by communication tools.
/// </summary>
public interface ICommunicationClient
{
    RpcItems Item { get; }
    RpcGroups Group { get; }
    RpcTemplates Template { get; }
    RpcSignatures Signature { get; }
}

/// <summary>
/// Narrow Client capability consumed by draft tools.
/// </summary>
public interface IDraftClient
{
    RpcItems Item { get; }
    RpcTemplates Template { get; }
}

/// <summary>
/// Narrow Client capability consumed by item classification tools
/// (set_category/set_topic/set_color).
/// </summary>
public interface IItemClassificationClient
{
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by assignment tools (category/topic/color).
/// </summary>
public interface IAssignmentClient
{
    /// <summary>
    /// There is no Item access here; only the category, topic and color adapters are reachable.
    /// </summary>
    RpcCategories Category { get; }
    RpcTopics Topic { get; }
    RpcColors Color { get; }
}

/// <summary>
/// Narrow Client capability consumed by metadata tools
/// (set_priority/set_reminder/set_state).
/// </summary>
public interface IItemMetadataClient
{
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by item-number tools
/// (assign/unassign item number, assign/unassign thread number).
/// </summary>
public interface IItemNumberClient
{
    /// <summary>
    /// Thread numbers, like item numbers, are handled through Item alone.
    /// </summary>
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by lock tools
/// (lock/unlock item, lock/unlock thread).
/// </summary>
public interface IItemLockClient
{
    /// <summary>
    /// Lock tools reach items only, and thread locks also go through Item.
    /// </summary>
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by contact mutation tools
/// (create_contact, update_contact).
/// </summary>
public interface IContactMutationClient
{
    RpcItems Item { get; }
}

/// <summary>
/// Narrow Client capability consumed by startup catalog fetch
/// (groups/topics/users/colors/user fields).
/// </summary>
public interface IStartupCatalogClient
{
    /// <summary>
    /// This omits Item, Category and Filter among others, so startup fetch cannot reach those
    /// adapters through this type.
    /// </summary>
    RpcGroups Group { get; }
    RpcTopics Topic { get; }
    RpcUsers User { get; }
    RpcColors Color { get; }
    RpcUserFields UserField { get; }
}

/// <summary>
/// Narrow Client capability consumed by telemetry/healthcheck tools.
/// </summary>
public interface ITelemetryClient
{
    /// <summary>
    /// This is Info only, so a consumer holding this type has no item access.
    /// </summary>
    RpcInfo Info { get; }
}

/// <summary>
/// Narrow Client capability consumed by attachment tools
/// (download/save/get_email_eml/get_letter_pdf).
/// </summary>
public interface IAttachmentClient
{
    RpcItems Item { get; }
    /// <summary>
    /// Downloads go through IGreyhoundDownloads rather than an Rpc adapter, alongside Item.
    /// </summary>
    IGreyhoundDownloads Download { get; }
}

/// <summary>
/// Narrow Client capability consumed by lookup tools
/// (list_topics/list_groups/list_users/list_colors/list_user_fields/
/// lookup_filter).
/// </summary>
public interface ILookupClient
{
    RpcTopics Topic { get; }
    RpcColors Color { get; }
    RpcGroups Group { get; }
    RpcUsers User { get; }
    RpcUserFields UserField { get; }
    /// <summary>
    /// Beyond the catalogs, lookups also need Filter and Info.
    /// </summary>
    RpcFilters Filter { get; }
    RpcInfo Info { get; }
}

// --- administrative clients ---------------------------------------------

/// <summary>
/// Narrow Client capability consumed by category administration tools
/// (create/update/delete/assign/unassign category).
/// </summary>
public interface ICategoryAdministrationClient
{
    RpcCategories Category { get; }
    RpcUsers User { get; }
}

/// <summary>
/// Narrow Client capability consumed by group administration tools
/// (create/update/delete group, assign/unassign categories).
/// </summary>
public interface IGroupAdministrationClient
{
    RpcGroups Group { get; }
    RpcCategories Category { get; }
}

/// <summary>
/// Narrow Client capability consumed by user-field administration tools
/// (create/update/delete user field).
/// </summary>
public interface IUserFieldAdministrationClient
{
    RpcUserFields UserField { get; }
}

/// <summary>
/// Narrow Client capability consumed by filter administration tools
/// (create/update/delete filter, assign/unassign categories/groups/users/topics/colors/user-fields).
/// </summary>
public interface IFilterAdministrationClient
{
    /// <summary>
    /// This is the widest administrative surface: every reference adapter except templates,
    /// signatures and text blocks, and no Item.
    /// </summary>
    RpcFilters Filter { get; }
    RpcGroups Group { get; }
    RpcUsers User { get; }
    RpcTopics Topic { get; }
    RpcColors Color { get; }
    RpcCategories Category { get; }
    RpcUserFields UserField { get; }
}

/// <summary>
/// Narrow Client capability consumed by signature administration tools.
/// </summary>
public interface ISignatureAdministrationClient
{
    /// <summary>
    /// Signatures and templates both pair with Group, not Category.
    /// </summary>
    RpcSignatures Signature { get; }
    RpcGroups Group { get; }
}

/// <summary>
/// Narrow Client capability consumed by template administration tools.
/// </summary>
public interface ITemplateAdministrationClient
{
    RpcTemplates Template { get; }
    RpcGroups Group { get; }
}

/// <summary>
/// Narrow Client capability consumed by text block administration tools
/// (create/update/delete text block, assign/unassign category).
/// </summary>
public interface ITextBlockAdministrationClient
{
    RpcTextBlocks TextBlock { get; }
    RpcCategories Category { get; }
}

/// <summary>
/// Narrow Client capability consumed by the text block read tools.
/// </summary>
public interface ITextBlockClient
{
    /// <summary>
    /// The read interface has no Category, unlike ITextBlockAdministrationClient.
    /// </summary>
    RpcTextBlocks TextBlock { get; }
}
