namespace TalkHubDesktop;

// What the Windows Forms SDK generates on .NET 6+, written out for net48.
internal static class ApplicationConfiguration
{
    internal static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
