/*
 * Wraps an InteropBitmap whose pixels are written in memory outside WPF. Invalidate queues a
 * Render-priority dispatcher call that makes WPF reread those pixels. Equality covers the bitmap,
 * the size and the DeviceLost subscribers.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Common;

namespace MelraLin.Video.GUI.WPF;

public sealed record RenderSourceInteropBitmap : RenderSourceBase
{
    /// <summary>
    /// A static action shared by all instances. Calling InteropBitmap.Invalidate makes WPF pick up
    /// the changed memory, and for any format other than Bgra32 a generation-1 collection follows
    /// each refresh.
    /// </summary>
    static readonly Action<System.Windows.Interop.InteropBitmap> _updateRenderTarget = v =>
    {
        v.Invalidate();
        if (v.Format != PixelFormats.Bgra32)
        {
            GC.Collect(1);
        }
    };
    readonly System.Windows.Interop.InteropBitmap _interopBitmap;
    readonly Size _size;

    public override event Action? DeviceLost;
    public RenderSourceInteropBitmap(System.Windows.Interop.InteropBitmap interopBitmap, Size size)
    {
        _interopBitmap = interopBitmap ?? throw new ArgumentNullException("interopBitmap");
        _size = size;
    }

    public override ImageSource Source => _interopBitmap;
    public override Size Size => _size;
    protected override Type EqualityContract => typeof(RenderSourceInteropBitmap);
    /// <summary>
    /// The Unit argument carries no data. Unlike the D3D source, every call queues its own
    /// callback, and nothing is queued when the bitmap has no dispatcher.
    /// </summary>
    public void Invalidate(Unit _)
    {
        _interopBitmap.Dispatcher?.BeginInvoke(DispatcherPriority.Render, _updateRenderTarget, _interopBitmap);
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(nameof(RenderSourceInteropBitmap));
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        // Uses the same multiply-then-add combination as the D3D source, over the bitmap
        // reference, the size and the DeviceLost delegate.
        var hashCode = base.GetHashCode();
        hashCode = (hashCode*-1521134295) + EqualityComparer<System.Windows.Interop.InteropBitmap>.Default.GetHashCode(_interopBitmap);
        hashCode = (hashCode*-1521134295) + EqualityComparer<Size>.Default.GetHashCode(_size);
        hashCode = (hashCode*-1521134295) + EqualityComparer<Action>.Default.GetHashCode(DeviceLost!);
        return hashCode;
    }

    public bool Equals(RenderSourceInteropBitmap? other)
    {
        if (ReferenceEquals(this, other)) return true;
        // Equal only when both share the same bitmap instance, the same size and an equal
        // DeviceLost delegate.
        return base.Equals((RenderSourceBase?)other)
               && EqualityComparer<System.Windows.Interop.InteropBitmap>.Default.Equals(_interopBitmap, other!._interopBitmap)
               && EqualityComparer<Size>.Default.Equals(_size, other._size)
               && EqualityComparer<Action>.Default.Equals(DeviceLost, other.DeviceLost);
    }

    RenderSourceInteropBitmap(RenderSourceInteropBitmap original) : base(original)
    {
        _interopBitmap = original._interopBitmap;
        _size = original._size;
        DeviceLost = original.DeviceLost;
    }
}
