namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Einstellungen einer Gruppe: Kontaktangaben, Beschreibung und
    /// <c>ForceTopic</c>.
    /// Null-Felder lassen die jeweilige Einstellung unberührt.
    /// </summary>
    public sealed record GroupFields(
        string? Email = null,
        string? Description = null,
        string? Phone = null,
        string? Fax = null,
        string? Mobile = null,
        string? PostalAddress = null,
        bool? ForceTopic = null)
    {
        /// <summary>
        /// Ob die Angabe nichts einstellt: dann unterbleibt der
        /// Schreibversuch.
        /// </summary>
        public bool IsEmpty => this == new GroupFields();

        /// <summary>
        /// Die tatsächlich gesetzten Felder als Schlüssel-Wert-Wörterbuch
        /// für Schreibroutinen mit optionalen Parametern: nicht
        /// angegebene Felder fehlen in ihm.
        /// </summary>
        public Dictionary<string, object?> ToChanges()
        {
            Dictionary<string, object?> changes = new(StringComparer.Ordinal);

            AddIfProvided(changes, "Email", Email);
            AddIfProvided(changes, "Description", Description);
            // Numbers are checked before the trim, so a bad one throws here and no dictionary is
            // returned.
            AddIfProvided(changes, "Phone", PhoneNumber(Phone, "phone"));
            AddIfProvided(changes, "Fax", PhoneNumber(Fax, "fax"));
            AddIfProvided(changes, "Mobile", PhoneNumber(Mobile, "mobile"));
            AddIfProvided(changes, "PostalAddress", PostalAddress);

            // ForceTopic is a bool, so it skips the trimming.
            if (ForceTopic is not null)
            {
                changes["ForceTopic"] = ForceTopic.Value;
            }

            return changes;
        }

        /// <summary>
        /// Prüft eine Telefonnummer und entfernt ihre Trennzeichen.
        /// Leere Angaben und Angaben der Form <c>Name &lt;+49123456789&gt;</c>
        /// bleiben unverändert.
        /// </summary>
        private static string? PhoneNumber(string? value, string parameter)
        {
            // Values containing '<' pass unchecked as the "Name <number>" form. Blank values pass,
            // and the trim in AddIfProvided turns them into an empty string.
            if (value is null || value.Contains('<', StringComparison.Ordinal) || value.Trim().Length == 0)
            {
                return value;
            }

            // Leerzeichen, Klammern, Bindestriche, Punkte und Schrägstriche darf
            // man verwenden; was dann übrig bleibt, ist die Nummer selbst.
            var number = string.Concat(value.Where(character =>
                character is not (' ' or '(' or ')' or '-' or '.' or '/')));
            // Only one leading '+' is dropped, so "+" alone or "++1" fails below. Example: "+49
            // (123) 456-789" becomes "+49123456789".
            var digits = number.StartsWith('+') ? number[1..] : number;

            // IsAsciiDigit rejects non-ASCII digits and any separator not removed above, such as a
            // tab.
            if (digits.Length == 0 || !digits.All(char.IsAsciiDigit))
            {
                throw new ArgumentException(
                    $"{parameter} '{value}' ist keine gültige Nummer: erlaubt sind Ziffern mit "
                    + "optionalem führendem '+', z.B. +49123456789, oder 'Name <+49123456789>'.");
            }

            return number;
        }

        /// <summary>
        /// Every provided string is trimmed, including Email and PostalAddress.
        /// </summary>
        private static void AddIfProvided(Dictionary<string, object?> changes, string key, string? value)
        {
            if (value is not null)
            {
                changes[key] = value.Trim();
            }
        }
    }
}
