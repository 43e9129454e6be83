using System;
using LicenseServer;

/// <summary>
/// Asks the licence server about a serial. The server here is the stand-in in stubs/LicenseServer,
/// which refuses everything, so every check fails and the program runs unlicensed.
/// </summary>
internal sealed class LicenseChecker : IDisposable
{
    private LicenseAuthority server = new LicenseAuthority();

    /// <summary>
    /// Start-up check of the saved serial.
    /// </summary>
    public bool aoj(string serial)
    {
        return server.Ask(LicenseRequest.Check, serial);
    }

    /// <summary>
    /// Registration: whether the typed serial is valid.
    /// </summary>
    public bool jy(string serial)
    {
        return server.Ask(LicenseRequest.Validate, serial);
    }

    /// <summary>
    /// Activates the serial on this computer and stores it when the server accepts.
    /// </summary>
    public void aok(string serial)
    {
        if (server.Ask(LicenseRequest.Activate, serial))
        {
            Periscope.Properties.Settings.Default.Serial = serial;
        }
    }

    /// <summary>
    /// Deactivation: true when the server releases the serial.
    /// </summary>
    public bool aom(string serial)
    {
        return server.Ask(LicenseRequest.Deactivate, serial);
    }

    public void Dispose()
    {
        server = null;
    }
}
