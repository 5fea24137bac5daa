using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This plate has only a pressure pad, with no force plate.
    /// </summary>
    public class MotionPlateVersion5 : MotionPlateVersion
    {
        public MotionPlateVersion5() : base(5)
        {
            // ForcePlate is left null, so callers must check HasForceSensors before using it.
            ForcePlate = null;
            PressurePad = new PressurePadVersion5();
            // The stance is 939 by 558 mm, matching the pad's 558 mm height.
            StanceSize = new SIDistance2D(Common.Units.SIDistance.FromMillimeters(939), Common.Units.SIDistance.FromMillimeters(558));
            PressurePadPosition = SIDistance2D.Zero;
            ForcePlatePosition = SIDistance2D.Zero;
        }

        public override string Name { get { return "Balance Plate 1"; } }

        public override DateTime ReleaseDate
        {
            get { return new DateTime(2012, 1, 28); }
        }
        public override bool IsDefinitionFileSupported { get { return false; } }

        public override bool HasForceSensors { get { return false; } }
        public override bool HasPressureSensors { get { return true; } }

        // stance size = length between each side sensor, as well as the length between the two middle 
        // pressure sensors on opposite sides. 
        public override SIDistance2D StanceSize { get; protected set; }

        // the pressure pad position is assumed to be on the back right corner, while the force plate is assumed to be on the front left corner.
        public override SIDistance2D PressurePadPosition { get; protected set; }
        public override SIDistance2D ForcePlatePosition { get; protected set; }
    }

    /// <summary>
    /// Test variant. It reuses the version 5 geometry but marks the pad with a test device type and
    /// uses version 1005.
    /// </summary>
    public class MotionPlateTestVersion1005 : MotionPlateVersion5
    {
        public MotionPlateTestVersion1005()
        {
            base.PressurePad.MeasurementDeviceType = PressurePadDeviceType.TestDeviceMp5;
            // The version is overwritten after the base constructor has set it to 5.
            base.Version = 1005;
        }

        public override string Name { get { return "Fake Motion Plate 5"; } }
    }
}
