/*
 * Video exception for DirectShow failures that keeps the HRESULT of an inner COMException, maps
 * some HRESULTs to specific error types, and prints a multi-line report. ParseInnerException runs
 * after the base constructor, so a matched HRESULT or an inner error type replaces the one passed
 * in; the inner error type, checked last, wins over the HRESULT mapping.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using DirectShowLib;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using IVideoErrorType = MelraLin.Video.Core.IVideoErrorType;

namespace MelraLin.Video.DirectShow.Misc;

public sealed class VideoExceptionDS : VideoException
{
    private int? _hresult;

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendFormat("{0}({1}):", nameof(VideoExceptionDS), ErrorType);

        if (!string.IsNullOrEmpty(Message))
        {
            sb.AppendFormat("\n\tMessage: {0}", Message);
        }
        
        if (_hresult is not null)
        {
            // Prints the HRESULT in decimal beside DirectShow's text for it, indented to fit under
            // this entry.
            sb.AppendFormat("\n\tHResult: {0} ({1})", _hresult.Value, DsError.GetErrorText(_hresult.Value).IndentNewLines());
        }
        
        if (InnerException is not null)
        {
            var innerExceptionString = InnerException.ToString().IndentNewLines();
            sb.AppendFormat("\n\tInnerException: {0}", innerExceptionString);
        }

        if (StackTrace is not null)
        {
            sb.AppendFormat("\n\tStacktrace: {0}", StackTrace.ToString());
        }

        return sb.ToString();
    }
    
    public VideoExceptionDS(VideoErrorEnum errorType, Exception? innerException) : base(errorType, innerException)
    {
        ParseInnerException(innerException);
    }

    public VideoExceptionDS(string? message, Exception? innerException) : base(message, innerException)
    {
        ParseInnerException(innerException);
    }

    private void ParseInnerException(Exception? innerException)
    {
        if (innerException is COMException comException)
        {
            _hresult = comException.ErrorCode;
            // The uint cast lets the cases use hex; for example ErrorCode -2147024882 becomes
            // 0x8007000E and sets UnsupportedSetting. Other codes keep the existing error type.
            switch ((uint)_hresult.Value)
            {
                case 0x8007000E: // E_OUTOFMEMORY
                    ErrorType = VideoErrorEnum.UnsupportedSetting;
                    break;
                case 0x800705AA: // ERROR_NO_SYSTEM_RESOURCES
                    ErrorType = VideoErrorEnum.VideoInputInUse;
                    break;
            }
        }
        if (innerException is IVideoErrorType innerExceptionErrorType)
        {
            ErrorType = innerExceptionErrorType.ErrorType;
        }
    }
}
