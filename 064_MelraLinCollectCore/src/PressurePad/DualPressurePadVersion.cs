/*
 * Base for dual pressure pad versions; GenericLayout returns the derived class's dual Layout
 * through the general IPressurePadLayout interface.
 */
using MelraLin.Collect.Core.PressurePad.Versions;

namespace MelraLin.Collect.Core.PressurePad
{
    public abstract class DualPressurePadVersion : PressurePadVersion
    {
        public abstract DualPressurePadLayout Layout { get; }

        public IPressurePadLayout GenericLayout => Layout;
    }
}
