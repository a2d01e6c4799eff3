/*
 * Keeps one running window per user and session: a later launch signals the first over a named
 * pipe and exits. The first instance starts the window and a background listener that restores it
 * for each pipe connection until the message loop ends.
 */
using System.IO.Pipes;
using System.Security.Principal;

namespace TalkHubDesktop;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // The user's SID and the session id make the name unique per user per logon session.
        var user = WindowsIdentity.GetCurrent().User!.Value;
        using var own = System.Diagnostics.Process.GetCurrentProcess();
        var pipeName = $"TalkHubDesktop-{user}-{own.SessionId}";
        // The Local prefix scopes the mutex to the session; first is true only when this call
        // created it, and the using keeps it owned for the whole run.
        using var mutex = new Mutex(true, @"Local\" + pipeName, out var first);
        if (!first)
        {
            using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            try
            {
                // Waits up to 3000 ms for the running instance; timeouts and pipe errors are
                // ignored, so a second launch exits quietly either way.
                client.Connect(3000);
                client.WriteByte(1);
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
            return;
        }
        ApplicationConfiguration.Initialize();
        using var window = new DesktopWindow();
        // Application.Run has no main form, so closing the window must end the loop explicitly.
        window.FormClosed += (_, _) => Application.ExitThread();
        window.Start(args.Contains("--startup"));
        using var cancellation = new CancellationTokenSource();
        // Not awaited; the finally below cancels it once the message loop returns.
        _ = ListenAsync(pipeName, window, cancellation.Token);
        try { Application.Run(); }
        finally { cancellation.Cancel(); }
    }

    private static async Task ListenAsync(string name, DesktopWindow window, CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // A fresh single-instance server each iteration, limited to the current user; an
                // accepted connection alone counts as a restore request, then the pipe is disposed
                // and recreated.
                using var pipe = new NamedPipeServerStream(name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                window.QueueRestore();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException)
        {
        }
    }
}
