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
        name = StringTable.Get(-1274281583);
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
            Add(song);
    }

    /// <summary>
    /// Order value of each song by id; the grid's order column reads and writes it.
    /// </summary>
    public Dictionary<string, decimal> OrderValues { get; private set; }

    public string GetId()
    {
        return id;
    }

    /// <summary>
    /// Sets the flag that keeps the list from being changed in the grid (drag and drop); network
    /// playlists of another owner carry it.
    /// </summary>
    public void SetReadOnly(bool value)
    {
        readOnly = value;
    }

    /// <summary>
    /// Adds a song at the end; a song already in the list is not added twice.
    /// </summary>
    public void Add(Song song)
    {
        if (OrderValues.ContainsKey(song.id))
            return;
        OrderValues[song.id] = OrderValues.Count == 0 ? 1 : OrderValues.Values.Max() + 1;
        boundSongs.Add(song);
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public string GetOwner()
    {
        return owner;
    }

    public void SetOwner(string value)
    {
        owner = value;
    }

    public PlaylistKind GetKind()
    {
        return kind;
    }

    public bool IsReadOnly()
    {
        return readOnly;
    }

    public List<Song> GetSongs()
    {
        return songs;
    }

    /// <summary>
    /// The songs as the grid binds them; indexes are the grid's data source indexes.
    /// </summary>
    public BindingList<Song> GetBoundSongs()
    {
        return boundSongs;
    }

    /// <summary>
    /// The songs in the order the user gave them in the order column.
    /// </summary>
    public List<Song> GetOrderedSongs()
    {
        return songs.OrderBy(song => OrderValues[song.id]).ToList();
    }
}
