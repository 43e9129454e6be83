using System;

namespace Periscope.ScopeTypes
{
    /// <summary>
    /// One entry of the song cache, saved in cachesongs.xml.
    /// </summary>
    public class LocalSong
    {
        public string SongID { get; set; }

        public int HashedSongID { get; set; }

        public long Bytes { get; set; }

        public DateTime DateAdded { get; set; }

        public DateTime LastPlayed { get; set; }
    }
}
