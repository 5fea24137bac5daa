/*
 * Defines plate model 6, which pairs the second force plate model with pressure pad version 6,
 * uses a 980 by 500 mm stance and places both at the origin.
 */
using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public class MotionPlateVersion6 : MotionPlateVersion
    {
        public MotionPlateVersion6() : base(6)
        {
            ForcePlate = new ForcePlateVersion2();
            PressurePad = new PressurePadVersion6();
            StanceSize = new SIDistance2D(Common.Units.SIDistance.FromMillimeters(980), Common.Units.SIDistance.FromMillimeters(500));
            // With a zero pad position, GetPressureCellBounds and PressureSensitiveBounds return
            // the pad's own rectangles unchanged.
            PressurePadPosition = SIDistance2D.Zero; 
            ForcePlatePosition = SIDistance2D.Zero;
        }

        public override string Name { get { return "Balance Plate 2"; } }
        public override DateTime ReleaseDate
        {
            get { return new DateTime(2012, 8, 1); }
        }
        /// <summary>
        /// Like model 4, and unlike models 1, 2, 3 and 5, this model reports that a definition file
        /// is supported.
        /// </summary>
        public override bool IsDefinitionFileSupported { get { return true; } }

        public override bool HasForceSensors { get { return false; } }

        public override bool HasPressureSensors { get { return true; } }

        // stance size = length between each side sensor, as well as the length between the two middle 
        // pressure sensors on opposite sides. 
        public override SIDistance2D StanceSize { get; protected set; }

        public override SIDistance2D PressurePadPosition { get; protected set; }
        public override SIDistance2D ForcePlatePosition { get; protected set; }
    }
}
