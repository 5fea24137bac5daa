using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This has the same geometry as version 4 but uses the version 3 pad, and definition files are
    /// not supported.
    /// </summary>
    public class MotionPlateVersion3 : MotionPlateVersion
    {
        public MotionPlateVersion3() : base(3)
        {
            ForcePlate = new ForcePlateVersion2();
            PressurePad = new PressurePadVersion3();
            // The stance of 980 by 500 mm matches the 98 by 50 cm size of force plate version 2.
            StanceSize = SIDistance2D.FromMillimeters(980, 500);
            // The pad is inset 8.5 mm in both directions from the plate origin.
            PressurePadPosition = SIDistance2D.FromMillimeters(8.5, 8.5);
            ForcePlatePosition = SIDistance2D.Zero;
        }

        public override string Name { get { return "Motion Plate 3"; } }
        public override bool IsDefinitionFileSupported { get { return false; } }
        public override bool HasForceSensors { get { return true; } }
        public override bool HasPressureSensors { get { return true; } }
        public override DateTime ReleaseDate
        {
            get { return new DateTime(2011, 1, 28); }
        }

        // stance size = length between each side sensor, as well as the length between the two middle 
        // pressure sensors on opposite sides. 
        public override SIDistance2D StanceSize { get; protected set; }

        // the pressure pad position is assumed to be on the back right corner, while the force plate is assumed to be on the front left corner.
        public override SIDistance2D PressurePadPosition { get; protected set; }
        public override SIDistance2D ForcePlatePosition { get; protected set; }
    }
}
