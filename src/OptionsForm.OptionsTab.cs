public sealed partial class OptionsForm
{
    /// <summary>
    /// The tab Options opens on. Sharing opens Notifications, the tab that holds the sharing
    /// services.
    /// </summary>
    public enum OptionsTab
    {
        General,
        Notifications,
        Sharing = Notifications
    }
}
