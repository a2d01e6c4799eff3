using System.IO.Pipes;

namespace TalkHubDesktop;

// net48 lacks PipeOptions.CurrentUserOnly; Mono honours its value.
internal static class PipeOptionsExtensions
{
    extension(PipeOptions)
    {
        internal static PipeOptions CurrentUserOnly => (PipeOptions)0x20000000;
    }
}
