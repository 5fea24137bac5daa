/*
 * Wraps an FFMS2 error-info struct in a managed exception whose message is the native buffer's
 * text, read up to its terminating null, with both error codes exposed and passed to AddData.
 */
using System;
using MelraLin.Utils.Extensions;
using static MelraLin.Video.FFMS2.Interop.FFMS2;

namespace MelraLin.Video.FFMS2;

public sealed class FFMS2Exception : Exception
{
    public FFMS_Errors ErrorType { get; }
    public FFMS_Errors SubType { get; }

    public unsafe FFMS2Exception(FFMS_ErrorInfo ffmsErrorInfo)
        : base(new string(ffmsErrorInfo.Buffer))
    {
        ErrorType = (FFMS_Errors)ffmsErrorInfo.ErrorType;
        SubType = (FFMS_Errors)ffmsErrorInfo.SubType;

        this.AddData(ErrorType);
        this.AddData(SubType);
    }
}
