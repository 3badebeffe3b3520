/*
 * Holds the German descriptions and JSON input schemas for the list_textblocks and get_textblock
 * tools. The schemas are keyed by the same names used in the tools' McpServerTool attributes. The
 * descriptions steer a model to search first, then fetch, then insert the result into create_item
 * or update_draft. The schemas spell out each parameter.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Greyhound.Mcp.Tools.TextBlocks;

public static class TextBlockToolMetadata
{
    /// <summary>
    /// Tells the model that the list search covers name, path and keywords, and that several blocks
    /// may go into one mail. It also says free variables are only available from get_textblock.
    /// </summary>
    public const string ListTextblocksDescription =
        "Sucht in den GREYHOUND-Textbausteinen (vorformulierte Text-/HTML-Snippets für Antworten, z.B. 'Keine Schnittstelle zum Drittsystem', 'Onboarding Pilotkunden'). Durchsucht Name, Pfad und KeyWords.\n\n" +
        "Workflow: Mit list_textblocks den passenden Baustein finden → mit get_textblock den (variablen-aufgelösten) Inhalt holen → diesen als body_html/body_text in create_item bzw. update_draft einsetzen. " +
        "Mehrere Bausteine pro Mail sind möglich; ein Baustein ist oft nur ein Teiltext (Anrede/Grußformel ggf. ergänzen).\n\n" +
        "Die freien (zu befüllenden) Variablen eines Bausteins liefert erst get_textblock ('free_variables'/'open_variables') — die Listensuche lädt sie nicht.";

    /// <summary>
    /// Instructs the model to fill free variables from context first and to ask the user only when
    /// a value is unclear. Omitting a variable leaves its placeholder empty. The text also names
    /// the returned fields.
    /// </summary>
    public const string GetTextblockDescription =
        "Lädt EINEN Textbaustein und löst seine Variablen serverseitig auf. Liefert Betreff (optional), HTML- und Text-Inhalt zum Einsetzen in eine E-Mail.\n\n" +
        "VARIABLEN: Hat der Baustein freie Variablen (siehe 'free_variables' aus list_textblocks bzw. 'open_variables' hier), soll das LLM deren Werte ZUERST aus dem Kontext herleiten — " +
        "z.B. $Name aus dem Empfänger, $Sendungsnummer aus dem Vorgang/der Anfrage — und über 'variables' ({Name: Wert}) übergeben. " +
        "NUR wenn ein Wert nicht eindeutig aus dem Kontext herleitbar ist, den Anwender fragen. Sagt der Anwender 'leer lassen', die Variable einfach weglassen (Platzhalter wird dann leer). " +
        "$User.*/$Item.*-Variablen werden automatisch aufgelöst (item_id als Kontext mitgeben).\n\n" +
        "Rückgabe: {id, name, subject, html, text, free_variables, open_variables}. 'open_variables' = freie Variablen ohne übergebenen Wert.";

    /// <summary>
    /// Each schema is parsed once and cloned, so the stored element no longer depends on its
    /// JsonDocument; keys compare ordinally. The get_textblock schema marks textblock_id as
    /// required, and the list_textblocks schema documents a default limit of 25, matching the
    /// method default.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["list_textblocks"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"query\":{\"type\":\"string\",\"description\":\"Suchbegriff (Name/Pfad/KeyWords). Weglassen = erste Treffer.\"},\"limit\":{\"type\":\"integer\",\"default\":25,\"description\":\"Max. Treffer (1–200).\"}}}").RootElement.Clone(),
        ["get_textblock"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"textblock_id\"],\"properties\":{\"textblock_id\":{\"type\":\"integer\",\"description\":\"ID aus list_textblocks.\"},\"variables\":{\"type\":\"object\",\"description\":\"Werte für freie Variablen als {Name: Wert}. Zuerst aus dem Kontext befüllen.\"},\"item_id\":{\"type\":\"integer\",\"description\":\"Optionales Kontext-Item (für $Item.*-Auflösung).\"}}}").RootElement.Clone(),
    };
}
