using MelraLin.Collect.Core.LaunchMonitor;

namespace MelraLin.Collect.GaldaRio;

public sealed partial class GaldaRioDataParser {
    /// <summary>
    /// GaldaRio sends its launch data inside the GaldaRioResult message only, so this is the
    /// launch part of <see cref="ParseStrokeData"/>.
    /// </summary>
    public LaunchData ParseLaunchData(string message) => ParseStrokeData(message).LaunchData;
}
