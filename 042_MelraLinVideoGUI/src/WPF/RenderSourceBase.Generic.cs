/*
 * Abstract base for render sources that expose a WPF ImageSource and a size. Subclasses supply
 * Source, Size and DeviceLost, while the base draws the image into a rectangle and defines
 * equality by Source and Size.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MelraLin.Video.GUI.WPF;

/// <summary>
/// This is a marker base class that allows different, largely unrelated rendering implementations, to
/// be used as a RenderSource as part of a WPF framework.
/// </summary>
public abstract class RenderSourceBase<T> : IRenderSource, IEquatable<IRenderSource>
{
    #region Properties
    
    public abstract ImageSource Source
    {
        get;
    }
    
    public abstract Size Size
    {
        get;
    }

    public abstract event Action? DeviceLost;

    #endregion
    #region Operators

    /// <summary>
    /// Delegates to Equals(IRenderSource), so two distinct sources with equal Source and Size
    /// compare equal.
    /// </summary>
    public static bool operator ==(RenderSourceBase<T> left, IRenderSource right)
    {
        return left.Equals(right);
    }
    
    public static bool operator !=(RenderSourceBase<T> left, IRenderSource right)
    {
        return !left.Equals(right);
    }
    
    #endregion
    #region Operations
    public void Draw(DrawingContext dc, Rect rect)
    {
        dc.DrawImage(Source, rect);
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires the exact same runtime type, unlike the IRenderSource overload, which accepts
        // any implementation.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((RenderSourceBase<T>)obj);
    }

    public bool Equals(IRenderSource other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Equals(Source, other.Source) && Size.Equals(other.Size);
    }

    public override int GetHashCode()
    {
        // Multiplying by 397 before the XOR keeps swapped Source and Size hashes from colliding as
        // easily; a null Source contributes 0.
        return ((Source?.GetHashCode() ?? 0) * 397) ^ Size.GetHashCode();
    }

    #endregion
}
