/*
 * Signals a non-success return code from the Foresight SDK wrappers.
 */
using System;

namespace MelraLin.Collect.ForesightGC2.Usb;

internal sealed class ForeSightException : Exception
{
    public ForeSightException(string message)
        : base(message)
    {
    }
}
