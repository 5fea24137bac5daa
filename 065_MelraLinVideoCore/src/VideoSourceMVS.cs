/*
 * Serializable video source of the MVS type; each constructor sets the type and attaches a new MVS
 * settings object, the second also handing identifier and name to the base.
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
    public class VideoSourceMVS : VideoSource
    {
        public VideoSourceMVS()
        {
            Type = VideoSourceTypeEnum.MVS;
            SettingsMVS = new VideoSourceSettingsMVS();
        }

        public VideoSourceMVS(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.MVS;
            SettingsMVS = new VideoSourceSettingsMVS();
        }

        /// <summary>
        /// The public setter lets a caller swap the settings instance.
        /// </summary>
        public VideoSourceSettingsMVS SettingsMVS { get; set; }
    }
}
