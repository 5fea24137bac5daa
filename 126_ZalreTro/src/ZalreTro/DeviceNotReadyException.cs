/*
 * Exception carrying a single fixed message looked up from the resource strings.
 */
using System;

namespace ZalreTro
{
    public class DeviceNotReadyException : Exception
    {
        public DeviceNotReadyException()
            : base(ResourceStrings.LookupString(1965465352))
        { }
    }
}
