/*
 * Describes dual sensor plate version 23 with the same structure as version 22 but its own number,
 * date, force plate version, further settings and three layout ids. Both plate sizes are built
 * from the base's ForcePlate Dimensions, so front and back are described as the same size.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.Devices.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    /// <summary>
    /// Dual plate layout version 23, built on the Torbetro 520 by 500 force plate.
    /// </summary>
    public class SensorPlateVersion23_Dual5250
        : DualForceSensorPlateVersion
    {
        public SensorPlateVersion23_Dual5250()
            : base(
                  23, 
                  "Dual Force Plate",
                  new DateTime(2020, 12, 18),
                  new ForcePlateVersion07_Torbetro_520By500(),
                  null,
                  true, 
                  false,
                  Length2d.FromCentimeters(100,52))
        {
            FrontForcePlateSize = new OrientedSize(ForcePlate.Dimensions);
            BackForcePlateSize = new OrientedSize(ForcePlate.Dimensions);
        }

        /// <summary>
        /// These ids are set by initializers that run before the base constructor; the two sizes,
        /// in contrast, hold their default until the constructor body assigns them.
        /// </summary>
        public override Guid LayoutDeviceId { get; } = new Guid("51B16BCE-D3C4-45EC-A27B-69F0C7673278");

        public override Guid LayoutBackForcePlateId { get; } = new Guid("625B8292-F3EC-468D-8963-E77F0E60A982");

        public override Guid LayoutFrontForcePlateId { get; } = new Guid("586880C7-67EB-4136-A2D4-561245694ED8");


        public override OrientedSize BackForcePlateSize { get; }

        public override OrientedSize FrontForcePlateSize { get; }
    }
}
