/// <summary>
/// The song list the view currently shows (set when the navigator changes the playlist).
/// </summary>
public static class SharedState
{
    private static AlbumSelection current = new AlbumSelection();

    public static AlbumSelection GetCurrent()
    {
        return current;
    }

    public static void SetCurrent(AlbumSelection selection)
    {
        current = selection;
    }
}
