// Stand-in for the licence server that LicenseChecker asks: it refuses every request, so the
// client always runs unlicensed and no serial is ever accepted, activated or released.
namespace LicenseServer
{
    public enum LicenseRequest
    {
        Check,
        Validate,
        Activate,
        Deactivate
    }

    public sealed class LicenseAuthority
    {
        /// <summary>
        /// Answers a request about a serial: always false (refused).
        /// </summary>
        public bool Ask(LicenseRequest request, string serial)
        {
            return false;
        }
    }
}
