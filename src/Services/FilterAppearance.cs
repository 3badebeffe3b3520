namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Wie sich ein Filter am Eingang ausgibt: unter welchem Symbol
    /// und an welcher Stelle.
    /// </summary>
    /// <param name="IconFrom">
    /// Ein anderer Filter, dessen Symbol geerbt wird: Kennung oder Name.
    /// Null lässt das Symbol unberührt.
    /// </param>
    /// <param name="Position">
    /// Stellung unter den Geschwistern.
    /// Null lässt die Stellung unberührt.
    /// </param>
    public sealed record FilterAppearance(object? IconFrom = null, FilterPosition? Position = null)
    {
        /// <summary>
        /// Ob die Angabe nichts ändert: dann unterbleibt der Schreibversuch.
        /// </summary>
        public bool IsEmpty => IconFrom is null && Position is null;
    }
}
