/*
 * Runs the built exe twice: the second launch must exit with code 0 while the first keeps running.
 */
using System.Diagnostics;

namespace TalkHubDesktop.Tests;

public class ProgramTests
{
    [Fact]
    public void SecondLaunchEndsWhileTheFirstKeepsRunning()
    {
        var exe = Path.Combine(AppContext.BaseDirectory, "TalkHubDesktop.exe");
        using var first = Process.Start(exe, "--startup");
        try
        {
            // Gives the first instance time to start up before the second launch.
            Thread.Sleep(4000);
            using var second = Process.Start(exe);
            Assert.True(second.WaitForExit(10000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
        }
        finally
        {
            first.Kill();
        }
    }
}
