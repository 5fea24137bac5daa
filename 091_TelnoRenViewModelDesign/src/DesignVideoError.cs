/*
 * Implements IVideoError with settable ErrorType and Exception, and with fixed text for ToString
 * and FriendlyExplanation, so every instance shows the same message.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using System;

namespace TelnoRen.ViewModel.Design
{
    public class DesignVideoError : IVideoError
    {
        /// <summary>
        /// Until set, ErrorType holds the enum's zero value and Exception holds null.
        /// </summary>
        public VideoErrorEnum ErrorType { get; set; }

        public Exception Exception { get; set; }

        public override string ToString()
        {
            return "Video Error Test";
        }
        public string FriendlyExplanation
        {
            get
            {
                return "Video Error Test explanation";
            }
        }
    }
}
