using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This plate has a force plate of version 1 and a single board pad of version 2.
    /// </summary>
    public class MotionPlateVersion2 : MotionPlateVersion
    {
        public MotionPlateVersion2() : base(2)
        {
            ForcePlate = new ForcePlateVersion1();
            PressurePad = new PressurePadVersion2();
            // The stance of 850 by 500 mm corresponds to the force plate version 1 size of 85 by
            // 50 cm.
            StanceSize = SIDistance2D.FromMillimeters(850, 500);
            // The 840 by 490 mm pad is inset 5 mm on each axis. That leaves it centred within an
            // 850 by 500 mm area.
            PressurePadPosition = SIDistance2D.FromMillimeters(5, 5);
            ForcePlatePosition = SIDistance2D.FromMillimeters(0, 0);
        }

        public override string Name { get { return "Motion Plate 2"; } }
        public override bool IsDefinitionFileSupported { get { return false; } }
        public override bool HasForceSensors { get { return true; } }
        public override bool HasPressureSensors { get { return true; } }
        public override DateTime ReleaseDate
        {
            get { return new DateTime(2010, 1, 28); }
        }

        // stance size = length between each side sensor, as well as the length between the two middle 
        // pressure sensors on opposite sides. 
        public override SIDistance2D StanceSize { get; protected set; }

        // the pressure pad position is assumed to be on the back right corner, while the force plate is assumed to be on the front left corner.
        public override SIDistance2D PressurePadPosition { get; protected set; }
        public override SIDistance2D ForcePlatePosition { get; protected set; }
    }
}
