/*
 * A device is started on a TBuffer and returns an IDisposable; Measuring exposes a flag.
 */
using System;

namespace MelraLin.Collect.Core.PressurePad
{
    public interface IHardwareDevice<in TBuffer>
    {
        IDisposable Start(TBuffer buffer);

        bool Measuring { get; }
    }
}
