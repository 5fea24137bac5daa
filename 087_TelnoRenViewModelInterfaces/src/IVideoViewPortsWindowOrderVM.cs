/*
 * Returns the camera angles of a view port in the order used for playback video.
 */
using System.Collections.Generic;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Interfaces;

public interface IVideoViewPortsWindowOrderVM
{
    IEnumerable<CameraAngleEnum> GetPlaybackVideoAnglesOrder(ViewPort viewPort);
}
