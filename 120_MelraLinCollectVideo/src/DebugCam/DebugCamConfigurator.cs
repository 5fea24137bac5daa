/*
 * Configurator object the debug-camera streamer hands out from GetConfig; it declares no members
 * of its own.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFmpeg;

namespace MelraLin.Collect.Video.DebugCam;
public sealed class DebugCamConfigurator : IVideoSourceConfigurator
{
}
