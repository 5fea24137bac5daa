using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// Describes one force plate generation by its device, its size and its sensor positions in
    /// plate coordinates.
    /// </summary>
    public abstract class ForcePlateVersion
    {
        public int Version { get; protected set; }

        public ForcePlateDeviceType MeasurementDeviceType { get; protected internal set; }
        public string MeasurementDeviceRevision { get; protected set; }
        public string MeasurementDeviceName {
            get { return MeasurementDeviceType.GetStringValue(); }
        }
        public string MeasurementDeviceManufacturer { get; protected set; }

        public string ForcePlateName { get; protected set; }

        public string ForcePlateManufacturer { get; protected set; }

        public SIDistance Width { get; protected set; }
        public SIDistance Length { get; protected set; }

        public SIDistance Height { get; protected set; }


        /// <summary>
        /// The width comes first, so X runs along the plate width and Y along its length.
        /// </summary>
        public SIDistance2D Dimensions { get { return new SIDistance2D(Width, Length); } }
        /// <summary>
        /// The centre is half of each dimension. For example, a 98 x 50 cm plate has its centre at
        /// (49, 25) cm.
        /// </summary>
        public SIDistance2D Center { get { return new SIDistance2D(Width / 2.0, Length / 2.0); } }

        // These should be right-aligned on the plate right. So ZFL should be close to the front left of the plate, and ZBR should be close
        // to the back right of the plate.
        public SIDistance2D FrontLeftZ { get; protected set; }
        public SIDistance2D FrontRightZ { get; protected set; }
        public SIDistance2D BackLeftZ { get; protected set; }
        public SIDistance2D BackRightZ { get; protected set; }

        public SIDistance2D FrontX { get; protected set; }
        public SIDistance2D BackX { get; protected set; }

        public SIDistance2D MiddleY { get; protected set; }
    }
}
