/*
 * Serializable video source of the Ximea type; each constructor sets the type and attaches a new
 * Ximea settings object, the second also passing identifier and name to the base.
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
    public class VideoSourceXimea : VideoSource
    {
        public VideoSourceXimea()
        {
            Type = VideoSourceTypeEnum.Ximea;
            SettingsXimea = new VideoSourceSettingsXimea();
        }

        public VideoSourceXimea(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.Ximea;
            SettingsXimea = new VideoSourceSettingsXimea();
        }

        /// <summary>
        /// The public setter lets a caller swap the settings instance.
        /// </summary>
        public VideoSourceSettingsXimea SettingsXimea { get; set; }
    }
}
