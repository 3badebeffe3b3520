namespace Greyhound.Mcp.Enrichment;

/// <summary>
/// User-field data-type codes that the mapper compares with UserFieldDefinition.DataType (an int).
/// </summary>
public static class UserFieldDataType
{
    public const int Boolean = 3;
}
