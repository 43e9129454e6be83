using System.Drawing;

/// <summary>
/// The program's images. Each is a blank (transparent) placeholder of the size its place shows;
/// the taskbar buttons get icons.
/// </summary>
internal static class IconResources
{
    private static Bitmap Blank(int width, int height)
    {
        return new Bitmap(width, height);
    }

    private static Icon BlankIcon()
    {
        return Icon.FromHandle(Blank(16, 16).GetHicon());
    }

    // Splash image.
    public static Bitmap yc() { return Blank(400, 250); }

    // Popup images: Facebook, scrobbled, tweeted.
    public static Bitmap xj() { return Blank(50, 50); }
    public static Bitmap xp() { return Blank(50, 50); }
    public static Bitmap yp() { return Blank(50, 50); }

    // Taskbar buttons: next, pause, play, previous.
    public static Icon aqc() { return BlankIcon(); }
    public static Icon aqd() { return BlankIcon(); }
    public static Icon aqe() { return BlankIcon(); }
    public static Icon aqf() { return BlankIcon(); }

    // Playback bar: expand (two states), previous, pause, next, play, and the three mode buttons.
    public static Bitmap yo() { return Blank(24, 24); }
    public static Bitmap yn() { return Blank(24, 24); }
    public static Bitmap ym() { return Blank(24, 16); }
    public static Bitmap yk() { return Blank(32, 24); }
    public static Bitmap yj() { return Blank(24, 16); }
    public static Bitmap yl() { return Blank(32, 24); }
    public static Bitmap xh() { return Blank(40, 40); }
    public static Bitmap xn() { return Blank(40, 40); }
    public static Bitmap xl() { return Blank(40, 40); }

    // Playlist navigator: local group, library, currently playing, network playlist, network group.
    public static Bitmap xx() { return Blank(32, 32); }
    public static Bitmap xf() { return Blank(32, 32); }
    public static Bitmap xo() { return Blank(32, 32); }
    public static Bitmap aqb() { return Blank(32, 32); }
    public static Bitmap yf() { return Blank(32, 32); }

    // Share and Options logos.
    public static Bitmap GetTwitterImage() { return Blank(16, 16); }
    public static Bitmap GetFacebookLogo() { return Blank(57, 57); }
    public static Bitmap GetLastfmLogo() { return Blank(57, 57); }
}
