/*
 * Describes video device connectivity for source identifiers and streamers. It adds observable
 * warning and error lists, updating a source, checking whether a source type is available, and
 * building a VideoSource from an identifier.
 */
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;

namespace TelnoRen.Video
{
  public interface IDeviceConnectivityVideo : IDeviceConnectivity<VideoSourceIdentifier, IVideoSourceStreamer>
                                            , IVideoSourceFactory
  {
    IObservableList<VideoError> Warnings { get; }
    IObservableList<VideoError> Errors { get; }
    Task UpdateVideoSourceAsync( VideoSource videoSource );

    bool CheckIsAvailable( VideoSourceType vs );
  }

  public interface IVideoSourceFactory
  {
    VideoSource CreateVideoSource( VideoSourceIdentifier id );
  }
}
