/*
 * Declares a rectangle shape that exposes its centre as an SIDistance2D.
 */
namespace TelnoRen.Common.Units
{
    public interface ISIRectangle
    {
        SIDistance2D Centre { get; }
    }
}
