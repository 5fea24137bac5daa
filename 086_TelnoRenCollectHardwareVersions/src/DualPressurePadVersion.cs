/*
 * Makes GenericLayout return the derived class's dual-pad Layout, so both accessors give the same
 * object.
 */
namespace TelnoRen.Collect.HardwareVersions
{
    public abstract class DualPressurePadVersion : PressurePadVersion
    {
        public override IPressurePadLayout GenericLayout
        {
            get
            {
                return Layout;
            }
        }

        public abstract DualPressurePadLayout Layout { get; }
    }
}
