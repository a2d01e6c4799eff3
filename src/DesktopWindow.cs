namespace TalkHubDesktop;

internal sealed class DesktopWindow : Form
{
    internal DesktopWindow() => Text = "TalkHub";

    internal void Start(bool hidden)
    {
        // Started at sign-in the window stays hidden, but its handle exists so that a later
        // restore can be marshalled onto this thread.
        if (hidden)
            CreateHandle();
        else
            Show();
    }

    internal void QueueRestore() => BeginInvoke(new Action(() =>
    {
        Show();
        if (WindowState == FormWindowState.Minimized)
            WindowState = FormWindowState.Normal;
        Activate();
    }));
}
