/*
 * Wraps DirectShow video failures in a VideoException and derives ErrorType from the inner
 * exception where it can. Both constructors call the base and then ParseInnerException, which
 * stores a COM HRESULT, maps known codes onto ErrorType and lets an inner IVideoErrorType override
 * that. ToString builds a multi-line report from the error type, message, HRESULT text, inner
 * exception and stack trace.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TelnoRen.Video.Common;
using DirectShowLib;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Interfaces;
using IVideoErrorType = TelnoRen.Video.Common.IVideoErrorType;

namespace TelnoRen.Video.DirectShow.Misc
{
  public class VideoExceptionDS : VideoException
  {
    /// <summary>
    /// Null unless the inner exception was a COMException; ToString prints the HResult line only
    /// when this is set.
    /// </summary>
    private int? _hresult = null;

    public VideoExceptionDS(VideoErrorEnum errorType, Exception innerException)
      : base(errorType, innerException)
    {
      ParseInnerException(innerException);
    }

    public VideoExceptionDS(string message, Exception innerException)
      : base(message, innerException)
    {
      ParseInnerException(innerException);
    }

    private void ParseInnerException(Exception innerException)
    {
      if (innerException is COMException)
      {
        _hresult = ((COMException)innerException).ErrorCode;
        // The unchecked cast lets the switch match hex HRESULTs above int.MaxValue; any unlisted
        // code keeps the ErrorType set by the base constructor.
        switch (unchecked((uint)_hresult.Value))
        {
          case 0x8007000E: // E_OUTOFMEMORY
            ErrorType = VideoErrorEnum.OutOfMemory;
            break;

          case 0x800705AA: // ERROR_NO_SYSTEM_RESOURCES
            ErrorType = VideoErrorEnum.InsufficientSystemResources;
            break;
        }
      }

      // This check runs after the COM mapping, so the inner exception's own ErrorType wins when
      // both apply.
      if (innerException is IVideoErrorType)
        ErrorType = ((IVideoErrorType)innerException).ErrorType;

    }

    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.AppendFormat("VideoExceptionDS({0}):", ErrorType);

      if (!String.IsNullOrEmpty((Message)))
        sb.AppendFormat("\n\tMessage: {0}", Message);

      if (_hresult.HasValue)
        sb.AppendFormat("\n\tHResult: {0} ({1})", _hresult.Value, DsError.GetErrorText(_hresult.Value).IndentNewLines());

      if (InnerException != null)
      {
        var inner = InnerException.ToString().IndentNewLines();
        sb.AppendFormat("\n\tInnerException: {0}", inner);
      }

      if (StackTrace != null)
      {
        sb.AppendFormat("\n\tStacktrace: {0}", StackTrace.ToString());
      }

      return sb.ToString();
    }

  }
}
