using System.Collections.Generic;


namespace Greyhound.Mcp.Services;


/// <summary>
/// The content fields of a template: kinds, groups, font, the first and
/// following page designs and the content.
/// </summary>
public sealed record TemplateContent(

 IReadOnlyList<string>? Kinds = null,

 IReadOnlyList<GroupAssignment>? Groups = null,

 string? FontName = null,

 long? FontSize = null,

 long? ParagraphSize = null,

 string? FirstPage = null,

 string? NextPage = null,

 string? Content = null)
{
  /// <summary>
  /// Only null counts as omitted. An empty list or an empty string counts as a value given.
  /// </summary>
  public bool IsEmpty => Kinds is null && Groups is null && FontName is null

   && FontSize is null && ParagraphSize is null && FirstPage is null

   && NextPage is null && Content is null;
}
