/*
 * Serializable video source of the PointGrey type; both constructors set the type and attach a
 * fresh PointGrey settings object, and the second also hands identifier and name to the base.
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
    public class VideoSourcePointGrey : VideoSource
    {
        public VideoSourcePointGrey()
        {
            Type = VideoSourceTypeEnum.PointGrey;
            SettingsPointGrey = new VideoSourceSettingsPointGrey();
        }

        public VideoSourcePointGrey(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.PointGrey;
            SettingsPointGrey = new VideoSourceSettingsPointGrey();
        }

        /// <summary>
        /// The public setter lets a caller replace the settings instance.
        /// </summary>
        public VideoSourceSettingsPointGrey SettingsPointGrey { get; set; }
    }
}
