/*
 * Unit contract whose single member returns an ISIValue named Default.
 */
namespace TelnoRen.Common.Interfaces
{
    public interface ISIUnit
    {
        ISIValue Default { get; }
    }
}
