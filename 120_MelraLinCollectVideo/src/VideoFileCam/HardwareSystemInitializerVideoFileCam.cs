/*
 * Owns the file camera client, built from a camera count or from file paths; initialization always
 * succeeds.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.Video.VideoFileCam;

public sealed class HardwareSystemInitializerVideoFileCam : HardwareSystemInitializerBase
{
  public HardwareSystemInitializerVideoFileCam(int numCameras) => Client = new(numCameras);

  public HardwareSystemInitializerVideoFileCam(IEnumerable<string> filePaths) => Client = new(filePaths);

  public FileCamClient Client { get; }

  protected override bool InitializeInternal() => true;
}
