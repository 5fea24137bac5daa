/*
 * Immutable holder of a pressure area's two-dimensional size, set once through the constructor and
 * afterwards only readable.
 */
using TelnoRen.Utilities;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Interfaces
{
    public class PressureDataLayout
    {
        public PressureDataLayout(Length2d pressureAreaDimensions)
        {
            Dimensions = pressureAreaDimensions;
        }
        public Length2d Dimensions { get; }
    }
}
