/*
 * Holds the YADIF compute shader's constant buffer values with value equality and a readable
 * ToString. Five data fields are followed by three padding fields, so the struct is eight uints,
 * 32 bytes. SetParametersCore fills the data fields and leaves the padding at zero.
 */
using System.Text;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Constant buffer parameters for YADIF deinterlacing.
/// </summary>
internal struct YadifParameters : IEquatable<YadifParameters>
{
    /// <summary>
    /// Width of the frame.
    /// </summary>
    public uint Width;

    /// <summary>
    /// Height of the frame.
    /// </summary>
    public uint Height;

    /// <summary>
    /// Parity: 0 = interpolate current field, 1 = interpolate previous field.
    /// </summary>
    public uint Parity;

    /// <summary>
    /// Top field first: 1 = true, 0 = false.
    /// </summary>
    public uint Tff;

    /// <summary>
    /// Skip spatial check: 0 = perform spatial check, 1 = skip spatial check.
    /// </summary>
    public uint SkipSpatialCheck;

    /// <summary>
    /// Pad1 to Pad3 raise the size from 20 to 32 bytes; a Direct3D 11 constant buffer's byte width
    /// must be a multiple of 16.
    /// </summary>
    public uint Pad1;

    public uint Pad2;

    public uint Pad3;

    /// <inheritdoc />
    public override readonly string ToString()
    {
        // Produces text like "YadifParameters { Width = 1920, ... Pad3 = 0 }".
        var sb = new StringBuilder();
        sb.Append("YadifParameters");
        sb.Append(" { ");
        // PrintMembers always returns true, so the trailing space is always appended.
        if (this.PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    private readonly bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Width = ");
        // Every field is printed, padding included, in declaration order.
        builder.Append(this.Width.ToString());
        builder.Append(", Height = ");
        builder.Append(this.Height.ToString());
        builder.Append(", Parity = ");
        builder.Append(this.Parity.ToString());
        builder.Append(", Tff = ");
        builder.Append(this.Tff.ToString());
        builder.Append(", SkipSpatialCheck = ");
        builder.Append(this.SkipSpatialCheck.ToString());
        builder.Append(", Pad1 = ");
        builder.Append(this.Pad1.ToString());
        builder.Append(", Pad2 = ");
        builder.Append(this.Pad2.ToString());
        builder.Append(", Pad3 = ");
        builder.Append(this.Pad3.ToString());
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(YadifParameters left, YadifParameters right)
    {
        // Defined through ==, which defers to Equals, so both operators always agree.
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(YadifParameters left, YadifParameters right)
    {
        return left.Equals(right);
    }

    /// <inheritdoc />
    public override readonly int GetHashCode()
    {
        // Combines all eight field hashes in declaration order, multiplying by -1521134295 before
        // each addition.
        return ((((((EqualityComparer<uint>.Default.GetHashCode(this.Width) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Height)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Parity)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Tff)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.SkipSpatialCheck)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Pad1)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Pad2)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.Pad3);
    }

    /// <inheritdoc />
    public override readonly bool Equals(object? obj)
    {
        // A null or any other type gives false before the cast is reached.
        return obj is YadifParameters && Equals((YadifParameters)obj);
    }

    /// <inheritdoc />
    public readonly bool Equals(YadifParameters other)
    {
        // The padding fields take part in equality, so values differing only in padding are
        // unequal.
        return EqualityComparer<uint>.Default.Equals(this.Width, other.Width) && EqualityComparer<uint>.Default.Equals(this.Height, other.Height) && EqualityComparer<uint>.Default.Equals(this.Parity, other.Parity) && EqualityComparer<uint>.Default.Equals(this.Tff, other.Tff) && EqualityComparer<uint>.Default.Equals(this.SkipSpatialCheck, other.SkipSpatialCheck) && EqualityComparer<uint>.Default.Equals(this.Pad1, other.Pad1) && EqualityComparer<uint>.Default.Equals(this.Pad2, other.Pad2) && EqualityComparer<uint>.Default.Equals(this.Pad3, other.Pad3);
    }
}
