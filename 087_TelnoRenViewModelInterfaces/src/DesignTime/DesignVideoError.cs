/*
 * Provides a fixed IVideoError with constant message texts, so the camera views can show how an
 * error looks.
 */
using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class DesignVideoError : IVideoError
    {
        public VideoErrorEnum ErrorType { get; set; }
        public Exception Exception { get; set; }

        public string ToString()
        {
            return "Video Error Test";
        }

        public string FriendlyExplanation
        {
            get { return "Video Error Test explanation"; }
        }
    }
}
