/*
 * Exception raised with no arguments, so it carries only the base default message.
 */
using System;

namespace TelnoRen.Collect.NI
{
    public class NIDeviceException : Exception
    {
        public NIDeviceException() : base() { }
    }
}
