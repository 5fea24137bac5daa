/*
 * Describes dual sensor plate version 22, handing the base constructor its number, name, a date,
 * the force plate version it is built on and further settings, and fixing three layout ids. Front
 * and back sizes both come from the base's ForcePlate Dimensions, so the two plates are described
 * as the same size.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.Devices.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    /// <summary>
    /// Dual plate layout version 22, built on the Torbetro 500 by 600 force plate.
    /// </summary>
    public class SensorPlateVersion22_Dual5060
        : DualForceSensorPlateVersion
    {
        public SensorPlateVersion22_Dual5060()
            : base(
                  22,
                  "Dual Force Plate",
                  new DateTime(2020, 9, 16),
                  new ForcePlateVersion06_Torbetro_500By600(),
                  null,
                  true, 
                  false,
                  Length2d.FromCentimeters(101,60))
        {
            FrontForcePlateSize = new OrientedSize(ForcePlate.Dimensions);
            BackForcePlateSize = new OrientedSize(ForcePlate.Dimensions);
        }

        /// <summary>
        /// Auto-property initializers run before the base constructor, so these ids are already set
        /// if it reads them, while the two sizes are assigned only in the body after it.
        /// </summary>
        public override Guid LayoutDeviceId { get; } = new Guid("E3565AE9-EC24-482E-86FF-6AF57D436ABA");

        public override Guid LayoutBackForcePlateId { get; } = new Guid("0BB1A387-8F52-4E34-BF11-F0593C1BA202");

        public override Guid LayoutFrontForcePlateId { get; } = new Guid("6207A67F-37CB-4E80-89DF-CE861ECCBA1A");

        public override OrientedSize BackForcePlateSize { get; }

        public override OrientedSize FrontForcePlateSize { get; }
    }
}
