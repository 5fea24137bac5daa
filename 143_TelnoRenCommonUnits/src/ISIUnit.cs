/*
 * Declares a unit that supplies a default SIValue through a read-only property.
 */
namespace TelnoRen.Common.Units
{
    public interface ISIUnit
    {
        SIValue Default { get; }
    }
}
