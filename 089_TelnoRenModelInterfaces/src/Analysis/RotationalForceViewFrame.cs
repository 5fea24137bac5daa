/*
 * Wraps one stanceless torque value in a mutable class. The parameterless constructor leaves that
 * value at default(Torque).
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public sealed class RotationalForceViewFrame
    {
        public RotationalForceViewFrame() { }


        public RotationalForceViewFrame(UnitsNet.Torque stancelessRotationalForce)
        {
            this.StancelessRotationalForce = stancelessRotationalForce;
        }
        /// <summary>Stanceless rotational force result</summary>
        public UnitsNet.Torque StancelessRotationalForce;
    }

}
