using System;

namespace TelnoRen.Model.Interfaces.Types;

/// <summary>
/// Represents a 2D rectangle defined using float precision values We had to do this because
/// SkiaSharp is yet to add support for .NET Standard and using it would have required us to
/// add Xamarin references here.
/// </summary>
/// <remarks>Based on Xamarin.Forms.Rectangle</remarks>
public readonly struct FloatRect(float x, float y, float width, float height) : IEquatable<FloatRect>
{
    public readonly float X = x;

    public readonly float Y = y;

    public readonly float Width = width;

    public readonly float Height = height;

    public float Left => X;

    public float Top => Y;

    /// <summary>
    /// Right and Bottom are far edges: X=10 with Width=5 gives Right=15, and a negative Width puts
    /// Right to the left of X.
    /// </summary>
    public float Right => X + Width;

    public float Bottom => Y + Height;

    /// <summary>
    /// Exact float comparison on all four fields, so a rect holding NaN is never equal to anything,
    /// itself included.
    /// </summary>
    public bool Equals(FloatRect other) => X == other.X
                                           && Y == other.Y
                                           && Width == other.Width
                                           && Height == other.Height;

    public override bool Equals(object? obj) => obj is FloatRect rect && Equals(rect);

    public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

    public static bool operator ==(FloatRect a, FloatRect b) => a.Equals(b);

    public static bool operator !=(FloatRect a, FloatRect b) => !a.Equals(b);
}
