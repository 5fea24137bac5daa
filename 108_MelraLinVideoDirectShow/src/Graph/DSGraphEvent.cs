/*
 * Immutable DirectShow graph event, a code with its two raw parameters, compared by value over all
 * three fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DirectShowLib;

namespace MelraLin.Video.DirectShow.Graph;

[SuppressMessage("ReSharper", "UseDeconstruction")]
public readonly struct DSGraphEvent : IEquatable<DSGraphEvent>
{
    public readonly EventCode EventCode;
    public readonly IntPtr Param1;
    public readonly IntPtr Param2;

    public DSGraphEvent(EventCode evCode, IntPtr evParam1, IntPtr evParam2)
    {
        EventCode = evCode;
        Param1 = evParam1;
        Param2 = evParam2;
    }

    /// <summary>
    /// Parameters are compared as pointer values, not by the data they point to.
    /// </summary>
    public bool Equals(DSGraphEvent other) => 
        EventCode == other.EventCode && Param1.Equals(other.Param1) && Param2.Equals(other.Param2);

    public override bool Equals(object? obj) => obj is DSGraphEvent other && Equals(other);

    /// <summary>
    /// Equal events match in all three fields, so they also get equal hashes here.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine((int)EventCode, Param1, Param2);
    
    public static bool operator ==(DSGraphEvent left, DSGraphEvent right) => left.Equals(right);
    public static bool operator !=(DSGraphEvent left, DSGraphEvent right) => !left.Equals(right);
}
