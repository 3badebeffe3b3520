using System.Linq;

namespace Greyhound.Mcp.Enrichment;

// Decodes the item flags bitmask into its named properties.
public static class ItemFlags {
  /// <summary>Flag bit values of the item flags mask.</summary>
  public static IReadOnlyDictionary<string, int> Mask { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) {
    ["read"] = 1,
    ["deleted"] = 2,
    ["escalated"] = 4,
    ["spam"] = 8,
    ["failure"] = 16,
    ["waiting"] = 32,
    ["unsent"] = 64,
    ["attachment"] = 128,
    ["wholeday"] = 256,
    ["recurrence"] = 512,
    ["unclassifiable"] = 1024,
    ["protocol"] = 2048,
    ["remarks"] = 4096,
    ["use_html"] = 8192,
    ["eml"] = 16384,
    ["delivery_notification"] = 32768,
    ["campaign"] = 65536,
    ["archive_failure"] = 131072,
  };
  /// <summary>
  /// Every set bit yields its name, so 129 gives read and attachment; zero gives an empty array and
  /// bits outside the mask are ignored.
  /// </summary>
  public static string[] Decode(long value) =>
    Mask.Where(flag => (value & flag.Value) != 0).Select(flag => flag.Key).ToArray();
}
