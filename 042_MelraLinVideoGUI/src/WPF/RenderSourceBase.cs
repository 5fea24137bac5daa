/*
 * Base record for the render sources that WPF paints. Each subclass supplies the image, its size
 * and a device-lost event, and Draw stretches the image over the given rectangle. There are two
 * equality checks: the IRenderSource one compares what is shown, while record equality compares
 * the runtime type.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace MelraLin.Video.GUI.WPF;

public abstract record RenderSourceBase : IRenderSource
{
    public abstract ImageSource Source { get; }
    public abstract Size Size { get; }
    public abstract event Action? DeviceLost;

    public void Draw(DrawingContext dc, Rect rect)
    {
        dc.DrawImage(Source, rect);
    }

    /// <summary>
    /// Compares by content, the same Source and an equal Size, so two render sources of different
    /// subclasses can count as equal here.
    /// </summary>
    public bool Equals(IRenderSource? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return object.Equals(Source, other.Source) && Size.Equals(other.Size);
    }

    /// <summary>
    /// Record equality and the hash at this level depend only on this type token. Two base-level
    /// instances therefore match whenever their runtime types match, and subclasses add their own
    /// fields.
    /// </summary>
    protected virtual Type EqualityContract => typeof(RenderSourceBase);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(nameof(RenderSourceBase));
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returning true tells ToString to add a space before the closing brace.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append(nameof(Source));
        builder.Append(" = ");
        builder.Append(Source);
        builder.Append(", ");
        builder.Append(nameof(Size));
        builder.Append(" = ");
        builder.Append(Size);
        return true;
    }

    public override int GetHashCode()
    {
        return EqualityContract.GetHashCode();
    }

    public virtual bool Equals(RenderSourceBase? other)
    {
        return ReferenceEquals(this, other) || other is not null && EqualityContract == other.EqualityContract;
    }

    protected RenderSourceBase(RenderSourceBase original) { }

    protected RenderSourceBase() { }
}
