using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This plate has a force plate of version 2 and a dual board pressure pad of version 4.
    /// </summary>
    public class MotionPlateVersion4 : MotionPlateVersion
    {
        public MotionPlateVersion4() : base(4)
        {
            ForcePlate = new ForcePlateVersion2();
            PressurePad = new PressurePadVersion4();
            StanceSize = new SIDistance2D(Common.Units.SIDistance.FromMillimeters(980), Common.Units.SIDistance.FromMillimeters(500));
            // The pad is inset 8.5 mm in both directions from the plate origin.
            PressurePadPosition = SIDistance2D.FromMillimeters(8.5, 8.5);
            ForcePlatePosition = SIDistance2D.Zero;
        }

        public override string Name { get { return "Motion Plate 4"; } }
        public override DateTime ReleaseDate
        {
            get { return new DateTime(2011, 1, 28); }
        }
        public override bool IsDefinitionFileSupported { get { return true; } }

        public override bool HasForceSensors { get { return true; } }
        public override bool HasPressureSensors { get { return true; } }

        // stance size = length between each side sensor, as well as the length between the two middle 
        // pressure sensors on opposite sides. 
        public override SIDistance2D StanceSize { get; protected set; }

        // the pressure pad position is assumed to be on the back right corner, while the force plate is assumed to be on the front left corner.
        public override SIDistance2D PressurePadPosition { get; protected set; }
        public override SIDistance2D ForcePlatePosition { get; protected set; }
    }

    /// <summary>
    /// Test variant. It marks both devices with test device types and reports version 1004.
    /// </summary>
    public class MotionPlateTestVersion1004 : MotionPlateVersion4
    {
        public MotionPlateTestVersion1004()
        {
            // This relies on the base constructor having already created ForcePlate and
            // PressurePad.
            base.ForcePlate.MeasurementDeviceType = ForcePlateDeviceType.TestDeviceMp4;
            base.PressurePad.MeasurementDeviceType = PressurePadDeviceType.TestDeviceMp4;
            base.Version = 1004;

        }

        public override string Name { get { return "Fake Motion Plate 4"; } }
    }
}
