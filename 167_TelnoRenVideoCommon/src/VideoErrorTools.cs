/*
 * Declares the contracts for objects that raise video errors and for values that carry a
 * VideoErrorEnum category.
 */
using System.ComponentModel;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
    public interface IVideoErrorOwner : ISynchronizeInvoke, IWindowMessageHandler, ITimerService
    {
        /// <summary>
        /// Error passes the IVideoError to each subscriber.
        /// </summary>
        event System.Action<IVideoError> Error;
        void FireError( IVideoError videoError );
    }

    public interface IVideoErrorType
    {
        VideoErrorEnum ErrorType
        {
            get;
        }
    }
}
