/*
 * Holds the per-user local application data folder the desktop app uses.
 */
namespace TalkHubDesktop;

internal static class DesktopSettings
{
    internal static readonly string DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalkHubDesktop");
}
