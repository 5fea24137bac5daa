// Stand-in for SharpDX.DirectSound: the flags of a buffer lock.
using System;

namespace SharpDX.DirectSound
{
    [Flags]
    public enum LockFlags
    {
        None = 0,
    }
}
