/*
 * Distance contract comparable with other distances; only the meter value can be set, while
 * centimeter and millimeter values are read-only.
 */
namespace TelnoRen.Common.Interfaces
{
    public interface ISIDistance : System.IComparable<ISIDistance>
    {
        double Meters { get; set; }

        double Centimeters { get; }
        double Millimeters { get; }
    }
}
