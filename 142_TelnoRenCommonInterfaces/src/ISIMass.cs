/*
 * Mass contract comparable with other masses, read only in kilograms.
 */
namespace TelnoRen.Common.Interfaces
{
    public interface ISIMass : System.IComparable<ISIMass>
    {
        double Kilograms { get; }
    }
}
