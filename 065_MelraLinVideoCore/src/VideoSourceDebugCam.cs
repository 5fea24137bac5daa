/*
 * Serializable video source of the DebugCam type. Both constructors attach a new settings object,
 * set the type, and start the source disabled but already marked connected; the second also passes
 * identifier and name to the base.
 */
#region

using System;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Utils;

#endregion

namespace MelraLin.Video.Core
{
    [Serializable]
    public class VideoSourceDebugCam : VideoSource
    {
        public VideoSourceDebugCam()
        {
            Settings = new VideoSourceDebugCamSettings();

            Type = VideoSourceTypeEnum.DebugCam;
            IsEnabled = false;
            IsConnected = true;
        }

        /// <summary>
        /// Settable, so a caller can replace the default settings object made by the constructors.
        /// </summary>
        public VideoSourceDebugCamSettings Settings { get; set; }


        public VideoSourceDebugCam(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Settings = new VideoSourceDebugCamSettings();

            Type = VideoSourceTypeEnum.DebugCam;
            IsEnabled = false;
            IsConnected = true;
        }
    }
}
