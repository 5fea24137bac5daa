/*
 * Makes GenericLayout return the derived class's single-pad Layout, so both accessors give the
 * same object.
 */
namespace TelnoRen.Collect.HardwareVersions
{
    public abstract class SinglePressurePadVersion : PressurePadVersion
    {
        public override IPressurePadLayout GenericLayout
        {
            get
            {
                return Layout;
            }
        }

        public abstract SinglePressurePadLayout Layout { get; }
    }
}
