// Stand-in for Windows' account identity, which Mono on Linux leaves unimplemented. The login
// name stands for the account's SID: it only scopes the pipe and mutex names to one user.
// Compiled only off Windows.
namespace TalkHubDesktop;

internal sealed class WindowsIdentity
{
    internal Account User { get; } = new(Environment.UserName);

    internal static WindowsIdentity GetCurrent() => new();

    internal sealed class Account(string value)
    {
        internal string Value { get; } = value;
    }
}
