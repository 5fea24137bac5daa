/*
 * Immutable ARGB color stored as four bytes, built directly or parsed from a hex string, with
 * value equality over all four channels.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public readonly struct RgbColor : IEquatable<RgbColor>
{
	public readonly byte A;
	
	public readonly byte R;
	
	public readonly byte G;
	
	public readonly byte B;
	
	public RgbColor(byte a, byte r, byte g, byte b)
	{
		A = a;
		R = r;
		G = g;
		B = b;
	}
	
	public static RgbColor FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);
	
	/// <summary>
	/// Leading '#' characters are stripped. Six digits read as RRGGBB with opaque alpha 0xFF, and
	/// eight read as AARRGGBB, so "#80FF0000" yields A=128, R=255. Other lengths throw
	/// ArgumentException, and non-hex digits make Convert.ToByte throw.
	/// </summary>
	public static RgbColor FromHex(string hex)
	{
		hex = hex.TrimStart('#');
		return hex.Length switch
		{
			6 => new RgbColor(0xFF, Convert.ToByte(hex[..2], 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16)),
			8 => new RgbColor(Convert.ToByte(hex[..2], 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), Convert.ToByte(hex.Substring(6, 2), 16)),
			_ => throw new ArgumentException($"Unsupported hex color format: {hex}", nameof(hex)),
		};
	}
	
	public bool Equals(RgbColor other) =>
		A == other.A && R == other.R && G == other.G && B == other.B;
	
	public override bool Equals(object? obj) => obj is RgbColor other && Equals(other);
	
	public override int GetHashCode() => HashCode.Combine(A, R, G, B);
	
	public static bool operator ==(RgbColor a, RgbColor b) => a.Equals(b);
	
	public static bool operator !=(RgbColor a, RgbColor b) => !a.Equals(b);
}
