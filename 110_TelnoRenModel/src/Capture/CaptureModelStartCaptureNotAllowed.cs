/*
 * Exception type with no message or data beyond Exception's defaults.
 */
using System;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelStartCaptureNotAllowed : Exception
{
    public CaptureModelStartCaptureNotAllowed()
    {
    }
}
