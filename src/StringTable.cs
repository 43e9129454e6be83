/// <summary>
/// The program's hidden strings. Nothing is decoded here: each key gives a placeholder, its number
/// as text.
/// </summary>
internal static class StringTable
{
    public static string Get(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
