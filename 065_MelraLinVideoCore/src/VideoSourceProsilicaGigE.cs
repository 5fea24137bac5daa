/*
 * Serializable video source of the ProsilicaGigE type; both constructors set the type and attach a
 * fresh ProsilicaGigE settings object, and the second also hands identifier and name to the base
 * constructor.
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
    public class VideoSourceProsilicaGigE : VideoSource
    {
        public VideoSourceProsilicaGigE()
        {
            Type = VideoSourceTypeEnum.ProsilicaGigE;
            SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
        }

        public VideoSourceProsilicaGigE(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.ProsilicaGigE;
            SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
        }

        /// <summary>
        /// The public setter lets a caller replace the settings instance.
        /// </summary>
        public VideoSourceSettingsProsilicaGigE SettingsProsilicaGigE { get; set; }
    }
}
