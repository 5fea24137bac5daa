/*
 * Extension methods on VideoSourceTypeEnum. IsHighSpeed checks membership in the shared
 * HighSpeedTypes list, and ToFriendlyName maps each value to a display label. The list is public
 * and mutable, so anything that edits it changes what IsHighSpeed returns.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.Video;

namespace MelraLin.Video.Core
{
    public static class VideoSourceTypeExtensions
    {

        /// <summary>
        /// Five source types count as high speed. Any other value, such as Spinnaker or Mvs, gives
        /// false.
        /// </summary>
        public static readonly List<VideoSourceTypeEnum> HighSpeedTypes =
        [
            VideoSourceTypeEnum.AvtGigE,
            VideoSourceTypeEnum.PointGrey,
             VideoSourceTypeEnum.IdsUeye,
             VideoSourceTypeEnum.Halcon,
              VideoSourceTypeEnum.Ximea,
        ];

        public static bool IsHighSpeed(this VideoSourceTypeEnum vst) => HighSpeedTypes.Contains(vst);


        /// <summary>
        /// A value with no arm here, such as an integer cast to the enum, throws
        /// ArgumentOutOfRangeException naming the "type" parameter.
        /// </summary>
        public static string ToFriendlyName(this VideoSourceTypeEnum type) => type switch
        {
            VideoSourceTypeEnum.Unknown => "Unknown",
            VideoSourceTypeEnum.DirectShow => "DirectShow",
            VideoSourceTypeEnum.DvFireWire => "DV/FireWire",
            VideoSourceTypeEnum.AvtGigE => "AVT GigE",
            VideoSourceTypeEnum.PointGrey => "Point Grey",
            VideoSourceTypeEnum.VideoFile => "File source",
            VideoSourceTypeEnum.IdsUeye => "IDS UEye",
            VideoSourceTypeEnum.Ximea => "Ximea",
            VideoSourceTypeEnum.Halcon => "Halcon",
            VideoSourceTypeEnum.DebugCam => "DebugCam",
            VideoSourceTypeEnum.Spinnaker => "Spinnaker",
            VideoSourceTypeEnum.Mvs => "MVS",
            VideoSourceTypeEnum.Mobile => "Mobile Camera",
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };


    }


}
