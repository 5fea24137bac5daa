/*
 * Gives the Spinnaker backend its own VideoException subtype, with constructors that forward a
 * message, an error code, an inner exception or a combination of them to the base type.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using System;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker
{
    internal sealed class VideoExceptionSpinnaker : VideoException
    {
        public VideoExceptionSpinnaker(string message) : base(message)
        {
        }

        public VideoExceptionSpinnaker(VideoErrorEnum error) : base(error)
        {
        }

        /// <summary>
        /// With no error code supplied, the error is recorded as VideoErrorEnum.Unknown.
        /// </summary>
        public VideoExceptionSpinnaker(string message, Exception innerException) : base(VideoErrorEnum.Unknown, message, innerException)
        {
        }

        public VideoExceptionSpinnaker(VideoErrorEnum error, string message) : base(error, message)
        {
        }

        public VideoExceptionSpinnaker(VideoErrorEnum error, string message, Exception innerException) : base(error, message, innerException)
        {
        }
    }
}
