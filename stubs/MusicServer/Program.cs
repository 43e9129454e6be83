// Stand-in for the music server that Periscope talks to: a small HTTP server on 127.0.0.1 that keeps
// its library in a data folder of its own (library.xml) and answers the client's calls in XML that
// the client reads with XmlSerializer. Start: MusicServer.exe <port> [data folder].
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MusicServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4040;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var server = new Server(data);
            server.Start(port);
            Console.WriteLine("MusicServer listening on http://127.0.0.1:{0}/ with data in {1}", port, data);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Stand-in for the music server: the calls, their answers and the recorded log.
    /// </summary>
    internal sealed class Server
    {
        // Songs are generated at this byte rate; the Bass stand-in plays them at the same rate.
        private const int BytesPerSecond = 16000;
        private readonly string file;
        private readonly XDocument library;
        private readonly List<string> log = new List<string>();
        private HttpListener listener;

        public Server(string dataFolder)
        {
            file = Path.Combine(dataFolder, "library.xml");
            library = XDocument.Load(file);
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private XElement Root { get { return library.Root; } }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var q = context.Request.QueryString;
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path == "/version")
                {
                    Reply(context, "text/plain", Encoding.UTF8.GetBytes((string)Root.Attribute("version")));
                    return;
                }
                if (path == "/log")
                {
                    lock (library)
                        Reply(context, "text/plain", Encoding.UTF8.GetBytes(string.Join("\n", log)));
                    return;
                }
                XElement user;
                lock (library)
                    user = Root.Element("users").Elements("user").FirstOrDefault(u => (string)u.Attribute("name") == q["u"]);
                if (user == null || (string)user.Attribute("password") != q["p"])
                {
                    Reply(context, Error(40, "Wrong username or password."));
                    return;
                }
                string name = q["u"];
                if (path == "/stream")
                {
                    Stream(context, q["id"], q["offset"]);
                    return;
                }
                if (path == "/cover")
                {
                    Cover(context, q["id"]);
                    return;
                }
                XElement answer;
                lock (library)
                    answer = Call(path, q, name, user);
                Reply(context, answer);
            }
            catch (Exception ex)
            {
                try { Reply(context, Error(0, ex.Message)); } catch (Exception) { }
            }
        }

        private XElement Call(string path, System.Collections.Specialized.NameValueCollection q, string name, XElement user)
        {
            XElement playlist = Playlists().FirstOrDefault(p => (string)p.Attribute("id") == q["id"]);
            switch (path)
            {
                case "/login":
                    return new XElement("User", new XAttribute("name", name), user.Attribute("download"), user.Attribute("remote"));
                case "/songs":
                    return new XElement("ArrayOfSong", Songs().Select(SongElement));
                case "/playlists":
                    return new XElement("ArrayOfPlaylistWithSongs", Playlists().Select(PlaylistElement));
                case "/starred":
                    var starred = Root.Element("starred").Elements("user").FirstOrDefault(s => (string)s.Attribute("name") == name);
                    return new XElement("Starred", starred == null ? null : SongsOf(starred, "song"));
                case "/playlist/create":
                    int next = Playlists().Select(p => int.Parse((string)p.Attribute("id"))).DefaultIfEmpty(0).Max() + 1;
                    playlist = new XElement("playlist", new XAttribute("id", next.ToString("D6")), new XAttribute("name", q["name"] ?? string.Empty),
                                            new XAttribute("owner", name));
                    AddSongs(playlist, q.GetValues("songId"));
                    Root.Element("playlists").Add(playlist);
                    Save();
                    return PlaylistElement(playlist);
                case "/playlist/rename":
                case "/playlist/delete":
                case "/playlist/add":
                    if (playlist == null)
                        return Error(70, "Playlist not found.");
                    if ((string)playlist.Attribute("owner") != name)
                        return Error(50, string.Format("Playlist {0} belongs to {1}.", playlist.Attribute("name").Value, playlist.Attribute("owner").Value));
                    if (path == "/playlist/rename")
                        playlist.SetAttributeValue("name", q["name"]);
                    else if (path == "/playlist/delete")
                        playlist.Remove();
                    else
                        AddSongs(playlist, q.GetValues("songId"));
                    Save();
                    return new XElement("ok");
                case "/scrobble":
                    if (Song(q["id"]) == null)
                        return Error(70, "Song not found.");
                    log.Add(string.Format("scrobble {0} {1}", name, q["id"]));
                    return new XElement("ok");
                case "/remote":
                    if ((string)user.Attribute("remote") != "true")
                        return Error(60, "No remote player for this user.");
                    string action = q["action"];
                    if (action == "play" && Song(q["id"]) == null)
                        return Error(70, "Song not found.");
                    if (action != "play" && action != "start" && action != "stop" && action != "gain")
                        return Error(10, "Unknown remote action.");
                    log.Add(string.Format("remote {0} {1}", action, action == "play" ? q["id"] : action == "gain" ? q["gain"] : string.Empty).TrimEnd());
                    return new XElement("ok");
            }
            return Error(0, "Unknown call " + path);
        }

        private IEnumerable<XElement> Songs() { return Root.Element("songs").Elements("song"); }

        private IEnumerable<XElement> Playlists() { return Root.Element("playlists").Elements("playlist"); }

        private XElement Song(string id) { return Songs().FirstOrDefault(s => (string)s.Attribute("id") == id); }

        private static XElement SongElement(XElement song) { return new XElement("Song", song.Attributes()); }

        private IEnumerable<XElement> SongsOf(XElement list, string element)
        {
            return list.Elements("entry").Select(e => Song(e.Value)).Where(s => s != null).Select(s => new XElement(element, s.Attributes()));
        }

        private XElement PlaylistElement(XElement playlist)
        {
            return new XElement("PlaylistWithSongs", playlist.Attributes(), SongsOf(playlist, "entry"));
        }

        private void AddSongs(XElement playlist, string[] ids)
        {
            foreach (string id in ids ?? new string[0])
                if (Song(id) != null)
                    playlist.Add(new XElement("entry", id));
        }

        private static XElement Error(int code, string message)
        {
            return new XElement("Error", new XAttribute("code", code), new XAttribute("message", message));
        }

        private void Save()
        {
            library.Save(file);
        }

        /// <summary>
        /// The song's bytes from the offset (in seconds) to its end, generated from its size.
        /// </summary>
        private void Stream(HttpListenerContext context, string id, string offset)
        {
            XElement song;
            lock (library)
                song = Song(id);
            if (song == null)
            {
                Reply(context, Error(70, "Song not found."));
                return;
            }
            long size = (long)song.Attribute("size");
            long start = Math.Min(size, (long)BytesPerSecond * int.Parse(string.IsNullOrEmpty(offset) ? "0" : offset));
            context.Response.ContentType = "audio/mpeg";
            context.Response.ContentLength64 = size - start;
            var block = new byte[BytesPerSecond];
            using (var output = context.Response.OutputStream)
            {
                for (long done = start; done < size; done += block.Length)
                {
                    int length = (int)Math.Min(block.Length, size - done);
                    for (int i = 0; i < length; i++)
                        block[i] = (byte)((done + i) * 7 + id.Length);
                    output.Write(block, 0, length);
                }
            }
        }

        /// <summary>
        /// A generated cover: a square in a colour taken from the cover id, with the id written on it.
        /// </summary>
        private void Cover(HttpListenerContext context, string id)
        {
            int hash = (id ?? string.Empty).Aggregate(17, (h, c) => h * 31 + c) & 0xFFFFFF;
            using (var bitmap = new Bitmap(128, 128))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var memory = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(255, Color.FromArgb(hash)));
                graphics.DrawString(id ?? string.Empty, SystemFonts.DefaultFont, Brushes.White, 8, 56);
                bitmap.Save(memory, ImageFormat.Png);
                Reply(context, "image/png", memory.ToArray());
            }
        }

        private static void Reply(HttpListenerContext context, XElement answer)
        {
            Reply(context, "text/xml", Encoding.UTF8.GetBytes(new XDocument(answer).ToString()));
        }

        private static void Reply(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }
    }
}
