using System.Text;
using System.Text.RegularExpressions;

namespace Greyhound.Mcp.Enrichment;

// Repairs UTF-8 text that was double-encoded as Windows-1252 (mojibake).
public static partial class EncodingRepair {
  private const string MojibakePattern = @"[ÂÃâ][\u0080-\u00FFŒœŠšŸŽžƒˆ˜–—‘’‚“”„†‡•…‰‹›€]";
  /// <summary>
  /// Windows-1252 is only available through GetEncoding after this provider is registered.
  /// </summary>
  static EncodingRepair() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

  [GeneratedRegex(MojibakePattern)] private static partial Regex MojibakeSignature();

  /// <summary>Returns the text with any mojibake repaired, or unchanged when none is detected.</summary>
  public static string Repair(string? text) {
    if (string.IsNullOrEmpty(text) || !MojibakeSignature().IsMatch(text)) return text!;
    foreach (var e in new Encoding[] { Encoding.Latin1, Encoding.GetEncoding(1252) }) {
      try {
        var repaired = Encoding.UTF8.GetString(e.GetBytes(text));
        // A replacement character or a remaining signature means this decoding guessed wrong, so
        // the next encoding is tried.
        if (repaired.Contains('�') || MojibakeSignature().IsMatch(repaired)) continue;
        return repaired;
      }
      catch (EncoderFallbackException) { continue; }
      catch (DecoderFallbackException) { continue; }
    }
    return text;
  }
}
