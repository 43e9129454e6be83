// Stand-in for the Bass.Net audio library (Un4seen.Bass): a silent audio device and decoder with the
// members Periscope calls. Streams are handles; a stream's length comes from its bytes at a fixed
// rate of 16000 bytes per second (the rate the stand-in music server generates songs at); the
// position runs with the clock while the channel plays and the device is started, and the channel
// stops at its length. URL streams are really downloaded on a background thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Un4seen.Bass
{
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    [Flags]
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }

    [Flags]
    public enum BASSFlag { BASS_DEFAULT = 0 }

    public enum BASSConfig { BASS_CONFIG_NET_TIMEOUT }

    public enum BASSActive { BASS_ACTIVE_STOPPED, BASS_ACTIVE_PLAYING, BASS_ACTIVE_STALLED, BASS_ACTIVE_PAUSED }

    public enum BASSError { BASS_OK, BASS_ERROR_FILEOPEN, BASS_ERROR_HANDLE, BASS_ERROR_INIT }

    public static class BassNet
    {
        public static void Registration(string email, string key)
        {
        }
    }

    public static class Bass
    {
        public const int BytesPerSecond = 16000;

        private sealed class Channel
        {
            public long Length;          // bytes known so far (whole length once downloaded or Content-Length given)
            public bool Complete;        // all bytes present
            public bool Playing;
            public double PlayedMs;      // device-clock milliseconds played before StartedAt
            public double StartedAt;     // device clock when play (re)started
            public FileStream File;
            public volatile bool Freed;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private static readonly Dictionary<BASSConfig, int> config = new Dictionary<BASSConfig, int> { { BASSConfig.BASS_CONFIG_NET_TIMEOUT, 5000 } };
        private static readonly Stopwatch deviceClock = new Stopwatch();
        private static int nextHandle = 0x10000;
        private static bool initialized;
        private static float volume = 1f;
        private static BASSError lastError;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (sync)
            {
                initialized = true;
                deviceClock.Start();
                return Ok(true);
            }
        }

        public static Dictionary<int, string> BASS_PluginLoadDirectory(string dir)
        {
            // This device decodes its own streams; there are no plug-ins to load.
            return Ok(new Dictionary<int, string>());
        }

        public static float BASS_GetVolume()
        {
            return initialized ? Ok(volume) : Fail(BASSError.BASS_ERROR_INIT, -1f);
        }

        public static bool BASS_SetVolume(float value)
        {
            if (!initialized) return Fail(BASSError.BASS_ERROR_INIT, false);
            // This stub keeps any value. BASS accepts only 0 to 1 and fails with
            // BASS_ERROR_ILLPARAM otherwise.
            volume = value;
            return Ok(true);
        }

        public static bool BASS_Start()
        {
            if (!initialized) return Fail(BASSError.BASS_ERROR_INIT, false);
            deviceClock.Start();
            return Ok(true);
        }

        public static bool BASS_Pause()
        {
            if (!initialized) return Fail(BASSError.BASS_ERROR_INIT, false);
            deviceClock.Stop();
            return Ok(true);
        }

        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            lock (sync) config[option] = newvalue;
            return Ok(true);
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return lastError;
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!initialized) return Fail(BASSError.BASS_ERROR_INIT, 0);
            FileStream stream;
            try
            {
                stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (Exception)
            {
                return Fail(BASSError.BASS_ERROR_FILEOPEN, 0);
            }
            // The offset and length arguments are ignored, so the whole file is always the stream.
            // BASS opens only that part of the file.
            return Add(new Channel { File = stream, Length = stream.Length, Complete = true });
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            if (!initialized) return Fail(BASSError.BASS_ERROR_INIT, 0);
            HttpWebResponse response;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                lock (sync) request.Timeout = request.ReadWriteTimeout = config[BASSConfig.BASS_CONFIG_NET_TIMEOUT];
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                return Fail(BASSError.BASS_ERROR_FILEOPEN, 0);
            }
            // The offset argument is ignored and the download always starts at the first byte.
            // BASS starts streaming at that file position.
            Channel channel = new Channel { Length = Math.Max(0L, response.ContentLength) };
            int handle = Add(channel);
            Thread thread = new Thread(() => Download(channel, response, proc, user));
            thread.IsBackground = true;
            thread.Start();
            return handle;
        }

        private static void Download(Channel channel, HttpWebResponse response, DOWNLOADPROC proc, IntPtr user)
        {
            byte[] block = new byte[16384];
            GCHandle pin = GCHandle.Alloc(block, GCHandleType.Pinned);
            long received = 0;
            try
            {
                using (response)
                using (Stream body = response.GetResponseStream())
                {
                    int read;
                    while (!channel.Freed && (read = body.Read(block, 0, block.Length)) > 0)
                    {
                        received += read;
                        lock (sync) channel.Length = Math.Max(channel.Length, received);
                        if (proc != null) proc(pin.AddrOfPinnedObject(), read, user);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                pin.Free();
                lock (sync)
                {
                    channel.Complete = true;
                    if (!channel.Freed) channel.Length = received;
                }
                if (proc != null) proc(IntPtr.Zero, 0, user);
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (sync)
            {
                Channel channel;
                if (!channels.TryGetValue(handle, out channel)) return Fail(BASSError.BASS_ERROR_HANDLE, false);
                // The restart argument is ignored here, so play always resumes from PlayedMs. BASS
                // starts again from the beginning when restart is true.
                channel.StartedAt = deviceClock.Elapsed.TotalMilliseconds;
                channel.Playing = true;
                return Ok(true);
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (sync)
            {
                Channel channel;
                if (!channels.TryGetValue(handle, out channel)) return Fail(BASSError.BASS_ERROR_HANDLE, BASSActive.BASS_ACTIVE_STOPPED);
                lastError = BASSError.BASS_OK;
                if (!channel.Playing) return BASSActive.BASS_ACTIVE_STOPPED;
                if (Position(channel) >= channel.Length)
                {
                    if (!channel.Complete) return BASSActive.BASS_ACTIVE_STALLED;
                    channel.Playing = false;
                    channel.PlayedMs = channel.Length * 1000.0 / BytesPerSecond;
                    return BASSActive.BASS_ACTIVE_STOPPED;
                }
                return deviceClock.IsRunning ? BASSActive.BASS_ACTIVE_PLAYING : BASSActive.BASS_ACTIVE_PAUSED;
            }
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (sync)
            {
                Channel channel;
                if (!channels.TryGetValue(handle, out channel)) return Fail(BASSError.BASS_ERROR_HANDLE, -1L);
                return Ok(Math.Min(Position(channel), channel.Length));
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (sync)
            {
                if (!channels.ContainsKey(handle) || pos < 0) return Fail(BASSError.BASS_ERROR_HANDLE, -1.0);
                return Ok((double)pos / BytesPerSecond);
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            Channel channel;
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out channel)) return Fail(BASSError.BASS_ERROR_HANDLE, false);
                channels.Remove(handle);
                channel.Freed = true;
            }
            if (channel.File != null) channel.File.Dispose();
            return Ok(true);
        }

        private static double PlayedMs(Channel channel)
        {
            return channel.PlayedMs + (channel.Playing ? deviceClock.Elapsed.TotalMilliseconds - channel.StartedAt : 0);
        }

        private static long Position(Channel channel)
        {
            return (long)(PlayedMs(channel) * BytesPerSecond / 1000.0);
        }

        private static int Add(Channel channel)
        {
            lock (sync)
            {
                int handle = nextHandle++;
                channels[handle] = channel;
                return Ok(handle);
            }
        }

        private static T Ok<T>(T value)
        {
            lastError = BASSError.BASS_OK;
            return value;
        }

        private static T Fail<T>(BASSError error, T value)
        {
            lastError = error;
            return value;
        }
    }

    public static class Utils
    {
        /// <summary>Formats seconds as m:ss.</summary>
        public static string FixTimespan(double seconds, string format)
        {
            // The format argument is ignored and the result is always m:ss, with minutes running
            // past 59. Bass.Net formats by the format argument.
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0.0, Math.Floor(seconds)));
            return string.Format("{0}:{1:00}", (int)span.TotalMinutes, span.Seconds);
        }
    }

    /// <summary>A timer whose Tick runs on the UI thread that created it.</summary>
    public sealed class BASSTimer
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public event EventHandler Tick;

        public BASSTimer(int interval)
        {
            timer.Interval = interval;
            timer.Tick += (sender, e) => { if (Tick != null) Tick(this, e); };
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
