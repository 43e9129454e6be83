using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A song of the music server's library, as the server sends it and as the library list is saved.
/// Two songs with the same id are the same song.
/// </summary>
public class Song
{
    [XmlAttribute] public string id { get; set; }
    [XmlAttribute] public string title { get; set; }
    [XmlAttribute] public string artist { get; set; }
    [XmlAttribute] public string album { get; set; }
    [XmlAttribute] public string genre { get; set; }
    [XmlAttribute] public string camelot { get; set; }
    [XmlAttribute] public int duration { get; set; }
    [XmlAttribute] public long size { get; set; }
    [XmlAttribute] public string coverArt { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as Song;
        return other != null && other.id == id;
    }

    public override int GetHashCode()
    {
        return id == null ? 0 : id.GetHashCode();
    }
}

/// <summary>
/// The signed-in user's starred songs.
/// </summary>
public class Starred
{
    [XmlElement("song")] public List<Song> song { get; set; }
}

/// <summary>
/// The server's answer to a call it refuses.
/// </summary>
public class Error
{
    [XmlAttribute] public int code { get; set; }
    [XmlAttribute] public string message { get; set; }
}

/// <summary>
/// A playlist with its songs; network playlists come from the server in this form, local ones are
/// saved in it.
/// </summary>
public class PlaylistWithSongs
{
    [XmlAttribute] public string id { get; set; }
    [XmlAttribute] public string name { get; set; }
    [XmlAttribute] public string owner { get; set; }
    [XmlElement("entry")] public List<Song> entry { get; set; }
}
