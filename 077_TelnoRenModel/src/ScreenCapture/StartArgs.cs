using MelraLin.Collect.Core.Audio;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// What one screen recording captures: the monitor whose whole area is recorded, the audio device recorded
/// with it (null for none) and the file the recording is written to.
/// </summary>
/// <remarks>
/// Here, not in 013: its Monitor type is in 105, which references 013 (through 089).
/// </remarks>
public sealed class StartArgs
{
    public StartArgs(IAudioDevice? audioDevice, Monitor sourceMonitor, FileInfo outputFile)
    {
        AudioDevice = audioDevice;
        SourceMonitor = sourceMonitor ?? throw new ArgumentNullException(nameof(sourceMonitor));
        OutputFile = outputFile ?? throw new ArgumentNullException(nameof(outputFile));
    }

    public IAudioDevice? AudioDevice { get; }

    public Monitor SourceMonitor { get; }

    public FileInfo OutputFile { get; }
}
