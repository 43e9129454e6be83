using NLog;
using System;
using System.Threading;
using System.Windows.Forms;

using DevExpress.BonusSkins;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraSplashScreen;
using Periscope;

/// <summary>
/// Starts a background service on its own message-loop thread, shows the splash image, runs the
/// main window on the UI thread, and stops the service once that window closes.
/// </summary>
internal static class Launcher
{
   #region Methods (2)

  // Private Methods (2) 

  [STAThread]
  static void Main()
  {
    Application.EnableVisualStyles();
    Application.SetCompatibleTextRenderingDefault( false );
    serviceThread = new Thread( new ThreadStart( RunServiceHost ) );
    serviceThread.Priority = ThreadPriority.AboveNormal;
    serviceThread.IsBackground = true;
    // The service thread starts before the splash image and main window, so their setup runs
    // alongside the service start.
    serviceThread.Start();
    SplashScreenManager.ShowImage( IconResources.yc(), true, true );
    Application.Run( new MainForm() );
    // This runs only after the main window's loop returns, on the UI thread, while serviceHost was
    // assigned on the service thread.
    serviceHost.Stop();
    Application.Exit();
  }

  private static void RunServiceHost()
  {
    serviceHost = new ServiceHost();
    serviceHost.AddKeyDownHandler( new ServiceHost.ActionHandler( EventHandlers.OnKeyDown ) );
    serviceHost.AddKeyUpHandler( new ServiceHost.ActionHandler( EventHandlers.OnKeyUp ) );
    serviceHost.Start();
    // Gives the service thread its own message loop, which keeps the thread alive after its setup
    // is done.
    Application.Run();
  }

  #endregion Methods

  #region Fields (2)

  private static ServiceHost serviceHost;
  private static Thread serviceThread;

  #endregion Fields
}
