using MelraLin.Collect.Core.Audio;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// What one screen recording captures: the monitor whose whole area is recorded, the audio device recorded
/// with it (null for none) and the file the recording is written to.
/// </summary>
/// <remarks>
/// Declared here and not in 013 MelraLin.Video.Common (the owner the plan names): the monitor type,
/// MelraLin.Win32.InteropHelpers.Monitor, lives in 105 MelraLin.Wpf.Framework, which references 013.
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
