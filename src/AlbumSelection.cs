using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// A list of songs shown in the grid: the library, a generated list, or a local or network
/// playlist with its id, name, owner and the order value of each song (the grid's order column).
/// </summary>
public sealed class AlbumSelection
{
    public enum PlaylistKind
    {
        Local,
        Share
    }

    private readonly List<Song> songs = new List<Song>();
    private readonly BindingList<Song> boundSongs;
    private readonly PlaylistKind kind;
    private readonly string id;
    private string name;
    private string owner;
    private bool readOnly;

    public AlbumSelection() : this(PlaylistKind.Local)
    {
    }

    public AlbumSelection(PlaylistKind kind) : this(kind, Guid.NewGuid().ToString())
    {
        name = StringTable.ako(-1274281583);
    }

    public AlbumSelection(PlaylistKind kind, string id)
    {
        this.kind = kind;
        this.id = id;
        boundSongs = new BindingList<Song>(songs);
        OrderValues = new Dictionary<string, decimal>();
    }

    public AlbumSelection(List<Song> songs) : this()
    {
        foreach (Song song in songs)
            ky(song);
    }

    /// <summary>
    /// Order value of each song by id; the grid's order column reads and writes it.
    /// </summary>
    public Dictionary<string, decimal> OrderValues { get; private set; }

    public string ky()
    {
        return id;
    }

    /// <summary>
    /// Sets the flag that keeps the list from being changed in the grid (drag and drop); network
    /// playlists of another owner carry it.
    /// </summary>
    public void ky(bool value)
    {
        readOnly = value;
    }

    /// <summary>
    /// Adds a song at the end; a song already in the list is not added twice.
    /// </summary>
    public void ky(Song song)
    {
        if (OrderValues.ContainsKey(song.id))
            return;
        OrderValues[song.id] = OrderValues.Count == 0 ? 1 : OrderValues.Values.Max() + 1;
        boundSongs.Add(song);
    }

    public string kz()
    {
        return name;
    }

    public void kz(string value)
    {
        name = value;
    }

    public string la()
    {
        return owner;
    }

    public void la(string value)
    {
        owner = value;
    }

    public PlaylistKind aop()
    {
        return kind;
    }

    public bool aoq()
    {
        return readOnly;
    }

    public List<Song> aor()
    {
        return songs;
    }

    /// <summary>
    /// The songs as the grid binds them; indexes are the grid's data source indexes.
    /// </summary>
    public BindingList<Song> aos()
    {
        return boundSongs;
    }

    /// <summary>
    /// The songs in the order the user gave them in the order column.
    /// </summary>
    public List<Song> aot()
    {
        return songs.OrderBy(song => OrderValues[song.id]).ToList();
    }
}
