/*
 * Declares a torque read as a double in newton-metres and comparable with other torques.
 */
using System;

namespace TelnoRen.Common.Units
{
    public interface ISITorque : IComparable<ISITorque>
    {
        double Newtonmeters { get; }
    }
}
