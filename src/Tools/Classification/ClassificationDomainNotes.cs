/*
 * Holds three German text blocks that are appended to tool descriptions. They explain how a thread
 * (Vorgang) relates to its items, how to act when a user names a whole thread, and how to handle
 * bulk changes on live data.
 */
namespace Greyhound.Mcp.Tools.Classification;

/// <summary>
/// Domain notes shared by the classification tool descriptions. Each text starts with its own
/// blank-line separator and must stay const, because the descriptions concatenate it in const
/// initializers.
/// </summary>
public static class ClassificationDomainNotes
{
    /// <summary>
    /// Sets the rule the other notes build on: the thread number only groups items, and status,
    /// done, assignee, flag, topic and group exist per item, so any action on a thread is always an
    /// action on single items.
    /// </summary>
    public const string VorgangItemUnterscheidung =
        "\n\nBEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.";

    /// <summary>
    /// A four-step procedure: look at the thread's open items, act directly when there is one,
    /// judge several by their concern and ask back when unsure, then report item by item instead of
    /// saying the thread is done.
    /// </summary>
    public const string VorgangMeintAblauf =
        "\n\nWENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.";

    /// <summary>
    /// Tells the model to re-run the filter with list_items (without body snippets) right before a
    /// bulk change and apply item_ids only to the fresh hits. It should ask first on a large
    /// difference or before delete_item_permanent, and name skipped items.
    /// </summary>
    public const string CatchupAktualitaet =
        "\n\nAKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen.";
}
