public sealed partial class SearchPanel
{
    /// <summary>
    /// The search types, with the values of the designer's radio items.
    /// </summary>
    public enum SearchMode
    {
        Song = 0,
        Genre = 1,
        Artist = 2,
        Camelot = 3
    }
}
