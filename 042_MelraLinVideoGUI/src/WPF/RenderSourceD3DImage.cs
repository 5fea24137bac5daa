/*
 * Wraps a DxImageSource so that GPU textures produced off the UI thread can be shown in WPF.
 * Invalidate records the newest texture and queues at most one Render-priority dispatcher
 * callback. That callback borrows the texture and copies it into the image source, and it raises
 * DeviceLost when the copy reports that the device was lost.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Common;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.GUI.WPF.DirectX;

namespace MelraLin.Video.GUI.WPF;

public sealed record RenderSourceD3DImage : RenderSourceBase
{
    readonly DxImageSource _source;
    readonly Size _size;
    readonly Action<IEffectTexture> _updateRenderTarget;
    /// <summary>
    /// Holds the newest texture waiting to be shown. It is volatile because the producer writes it
    /// while the dispatcher callback reads it.
    /// </summary>
    volatile IEffectTexture? _pendingTexture;
    /// <summary>
    /// 0 when no callback is queued and 1 while one is queued. It is only changed through
    /// Interlocked.
    /// </summary>
    int _isUpdatePending;

    public RenderSourceD3DImage(DxImageSource source, Size size)
    {
        _size = size;
        _source = source ?? throw new ArgumentNullException(nameof(source));

        _updateRenderTarget = effectTexture =>
        {
            // A null texture, or one that cannot be borrowed, is skipped without drawing.
            var texture = effectTexture?.TryBorrowTexture();

            // UpdateRenderTarget returns true to indicate device loss
            if (texture is not null && _source.UpdateRenderTarget(texture, true))
            {
                DeviceLost?.Invoke();
            }
        };
    }

    public override event Action? DeviceLost;
    public override ImageSource Source => _source;
    public override Size Size => _size;
    protected override Type EqualityContract => typeof(RenderSourceD3DImage);

    public void Invalidate(IEffectTexture texture)
    {
        _pendingTexture = texture;
        // Only the call that moves the flag from 0 to 1 queues work. Example: three calls before
        // the dispatcher runs queue one callback, and that callback draws the third texture.
        if (Interlocked.CompareExchange(ref _isUpdatePending, 1, 0) == 0)
        {
            _source.Dispatcher?.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                // The flag is cleared before the texture is read. A texture that arrives after
                // this point queues a new callback instead of being dropped.
                Interlocked.Exchange(ref _isUpdatePending, 0);
                var texture = _pendingTexture;
                _updateRenderTarget(texture!);
            }));
        }
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(nameof(RenderSourceD3DImage));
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
        var hashCode = base.GetHashCode();
        // Combines base hash and each field with the same multiply-then-add step. The changing
        // pending texture and flag are included, so the hash can differ between calls.
        hashCode = (hashCode*-1521134295) + EqualityComparer<DxImageSource>.Default.GetHashCode(_source);
        hashCode = (hashCode*-1521134295) + EqualityComparer<Action<IEffectTexture>>.Default.GetHashCode(_updateRenderTarget);
        hashCode = (hashCode*-1521134295) + EqualityComparer<IEffectTexture>.Default.GetHashCode(_pendingTexture!);
        hashCode = (hashCode*-1521134295) + EqualityComparer<int>.Default.GetHashCode(_isUpdatePending);
        hashCode = (hashCode*-1521134295) + EqualityComparer<Action>.Default.GetHashCode(DeviceLost!);
        hashCode = (hashCode*-1521134295) + EqualityComparer<Size>.Default.GetHashCode(_size);
        return hashCode;
    }

    /// <summary>
    /// Every field counts, including the delegates and the pending state. Two instances are equal
    /// only while their queued textures and flags also match.
    /// </summary>
    public bool Equals(RenderSourceD3DImage? other)
    {
        if (ReferenceEquals(this, other)) return true;
        return base.Equals((RenderSourceBase?)other)
               && EqualityComparer<DxImageSource>.Default.Equals(_source, other!._source)
               && EqualityComparer<Action<IEffectTexture>>.Default.Equals(_updateRenderTarget, other._updateRenderTarget)
               && EqualityComparer<IEffectTexture?>.Default.Equals(_pendingTexture, other._pendingTexture)
               && EqualityComparer<int>.Default.Equals(_isUpdatePending, other._isUpdatePending)
               && EqualityComparer<Action>.Default.Equals(DeviceLost, other.DeviceLost)
               && EqualityComparer<Size>.Default.Equals(_size, other._size);
    }

    RenderSourceD3DImage(RenderSourceD3DImage original) : base(original)
    {
        _source = original._source;
        _updateRenderTarget = original._updateRenderTarget;
        _pendingTexture = original._pendingTexture;
        _isUpdatePending = original._isUpdatePending;
        DeviceLost = original.DeviceLost;
        _size = original._size;
    }
}
