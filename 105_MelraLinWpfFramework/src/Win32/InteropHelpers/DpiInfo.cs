using System.Windows;
using System.Windows.Media;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// Pixels per inch on both axes; 96 is the unscaled default. Converts between device pixels and
/// WPF logical units (1/96 inch).
/// </summary>
public readonly struct DpiInfo : IEquatable<DpiInfo>
{
    private const double DefaultPixelsPerInch = 96.0;

    public static readonly DpiInfo Default = new(96, 96);

    public DpiInfo(int pixelsPerInchX, int pixelsPerInchY)
    {
        PixelsPerInchX = pixelsPerInchX;
        PixelsPerInchY = pixelsPerInchY;
    }

    /// <summary>A scale factor, e.g. 1.25 gives 120 pixels per inch.</summary>
    public DpiInfo(double scaleFactor)
        : this((int)Math.Round(DefaultPixelsPerInch * scaleFactor), (int)Math.Round(DefaultPixelsPerInch * scaleFactor))
    {
    }

    public DpiInfo(DpiScale dpiScale)
        : this((int)Math.Round(dpiScale.PixelsPerInchX), (int)Math.Round(dpiScale.PixelsPerInchY))
    {
    }

    public int PixelsPerInchX { get; }

    public int PixelsPerInchY { get; }

    public double PixelsPerInchXFactor => PixelsPerInchX / DefaultPixelsPerInch;

    public double PixelsPerInchYFactor => PixelsPerInchY / DefaultPixelsPerInch;

    /// <summary>Scales logical units to device pixels.</summary>
    public Matrix TransformToDevice => new(PixelsPerInchXFactor, 0, 0, PixelsPerInchYFactor, 0, 0);

    public Point DevicePixelsToLogical(Point devicePoint) =>
        new(devicePoint.X / PixelsPerInchXFactor, devicePoint.Y / PixelsPerInchYFactor);

    public Size DeviceSizeToLogical(Size deviceSize) =>
        new(deviceSize.Width / PixelsPerInchXFactor, deviceSize.Height / PixelsPerInchYFactor);

    public Size LogicalSizeToDevice(Size logicalSize) =>
        new(logicalSize.Width * PixelsPerInchXFactor, logicalSize.Height * PixelsPerInchYFactor);

    public Thickness DeviceThicknessToLogical(Thickness deviceThickness) =>
        new(deviceThickness.Left / PixelsPerInchXFactor, deviceThickness.Top / PixelsPerInchYFactor,
            deviceThickness.Right / PixelsPerInchXFactor, deviceThickness.Bottom / PixelsPerInchYFactor);

    public bool Equals(DpiInfo other) => PixelsPerInchX == other.PixelsPerInchX && PixelsPerInchY == other.PixelsPerInchY;

    public override bool Equals(object? obj) => obj is DpiInfo other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(PixelsPerInchX, PixelsPerInchY);

    public override string ToString() => $"{PixelsPerInchX}x{PixelsPerInchY}";
}
