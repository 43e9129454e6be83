/// <summary>
/// The song list the view currently shows (set when the navigator changes the playlist).
/// </summary>
public static class SharedState
{
    private static AlbumSelection current = new AlbumSelection();

    public static AlbumSelection fw()
    {
        return current;
    }

    public static void fw(AlbumSelection selection)
    {
        current = selection;
    }
}
