/*
 * Torque contract comparable with other torques, read only in newton-meters.
 */
namespace TelnoRen.Common.Interfaces
{
    public interface ISITorque : System.IComparable<ISITorque>
    {
        double Newtonmeters { get; }
    }
}
