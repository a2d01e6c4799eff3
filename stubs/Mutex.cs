// Stand-in for Windows' named kernel mutex, which Mono keeps inside one process. It holds a lock
// on a file named after the mutex in the temp folder, which other processes see.
// Compiled only off Windows.
namespace TalkHubDesktop;

internal sealed class Mutex : IDisposable
{
    private readonly FileStream file;

    internal Mutex(bool initiallyOwned, string name, out bool createdNew)
    {
        file = new FileStream(Path.Combine(Path.GetTempPath(), name.Replace('\\', '-')), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        try
        {
            file.Lock(0, 1);
            createdNew = true;
        }
        catch (IOException)
        {
            file.Dispose();
            createdNew = false;
        }
    }

    public void Dispose() => file.Dispose();
}
