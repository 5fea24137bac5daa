/*
 * Describes a plate model that pairs a force plate with a pressure pad, and derived classes set
 * where each one sits. Rectangles local to the pad are moved into plate coordinates by adding
 * PressurePadPosition to their left-bottom corner, while width and height stay the same.
 */
using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public abstract class MotionPlateVersion
    {
        public abstract string Name { get; }
        public abstract DateTime ReleaseDate { get; }

        public abstract bool IsDefinitionFileSupported { get; }

        public abstract bool HasForceSensors { get; }

        public abstract bool HasPressureSensors { get; }
        public abstract SIDistance2D StanceSize { get; protected set; }

        public int Version { get; protected set; }

        public ForcePlateVersion ForcePlate { get; protected set; }
        public PressurePadVersion PressurePad { get; protected set; }

        // pressure sensitive bounds, taking the pressure pad position and its own pressure pad bounds into account.
        public SIRectangle PressureSensitiveBounds
        {
            get
            {
                // Needs PressurePad to be set. For example, a pad position of (5, 5) mm and
                // sensitive bounds with left 15 mm and bottom 15 mm give a corner at (20, 20) mm.
                return new SIRectangle(PressurePadPosition + 
                    (new SIDistance2D(PressurePad.SensitiveBounds.Left, PressurePad.SensitiveBounds.Bottom)), 
                    PressurePad.SensitiveBounds.Width, PressurePad.SensitiveBounds.Height);
            }
        }

        public abstract SIDistance2D PressurePadPosition { get; protected set; }
        public abstract SIDistance2D ForcePlatePosition { get; protected set; }

        protected MotionPlateVersion(int version)
        {
            Version = version;
        }

        public SIRectangle GetPressureCellBounds(int row, int col)
        {
            // Takes the pad's cached grid with the insensitive margin included, so each cell
            // already sits at its place in the pad before the pad position is added.
            var cellBounds = PressurePad.GetCellBounds(row, col, true);

            return new SIRectangle(PressurePadPosition +
                    (new SIDistance2D(cellBounds.Left, cellBounds.Bottom)),
                    cellBounds.Width, cellBounds.Height);
        }
    }
}
