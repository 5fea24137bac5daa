/*
 * A settable video error kind and exception with friendly text; IVideoErrorType exposes only the
 * kind, read-only.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Video
{

    public interface IVideoError
    {
        VideoErrorEnum ErrorType { get; set; }
        Exception Exception { get; set; }
        string FriendlyExplanation { get; }        
    }

    public interface IVideoErrorType
    {
        VideoErrorEnum ErrorType { get; }
    }
}
