/*
 * Exception that carries only an optional message and adds nothing to Exception.
 */
using System;

namespace TelnoRen.Model.Analysis.DataViews;
public sealed class DeviceLayoutMissingDeviceException : Exception
{
    public DeviceLayoutMissingDeviceException(string message) : base(message)
    {
    }

    public DeviceLayoutMissingDeviceException()
    {
    }
}
