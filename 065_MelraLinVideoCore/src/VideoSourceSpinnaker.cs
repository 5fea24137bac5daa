/*
 * Serializable video source of the Spinnaker type; both constructors set the type and attach a
 * fresh Spinnaker settings object, and the second also hands identifier and name to the base.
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
    public class VideoSourceSpinnaker : VideoSource
    {
        public VideoSourceSpinnaker()
        {
            Type = VideoSourceTypeEnum.Spinnaker;
            SettingsSpinnaker = new VideoSourceSettingsSpinnaker();
        }

        public VideoSourceSpinnaker(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.Spinnaker;
            SettingsSpinnaker = new VideoSourceSettingsSpinnaker();
        }

        /// <summary>
        /// The public setter lets a caller replace the settings instance.
        /// </summary>
        public VideoSourceSettingsSpinnaker SettingsSpinnaker { get; set; }
    }
}
