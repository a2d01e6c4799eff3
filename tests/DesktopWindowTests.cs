/*
 * Checks that a window started hidden becomes visible only after a queued restore runs.
 */
namespace TalkHubDesktop.Tests;

public class DesktopWindowTests
{
    [Fact]
    public void WindowStartedForSignInShowsOnlyAfterRestore()
    {
        using var window = new DesktopWindow();
        window.Start(true);
        Assert.False(window.Visible);

        window.QueueRestore();
        // The restore is posted to the message queue, so messages are pumped for up to 100 × 20
        // ms.
        for (var i = 0; i < 100 && !window.Visible; i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(window.Visible);
    }
}
