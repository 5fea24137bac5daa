using MelraLin.MotionCatalyst.DomainModel.Analysis;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Entries
{
    /// <summary>
    /// Carries a UnitsNet Speed, so the stored quantity keeps its own unit. A null value means no
    /// value.
    /// </summary>
    public sealed class UnitValueSpeed : IUnitValue<Speed?>
    {
        /// <summary>
        /// When unit is left null, display uses the canonical unit and no override applies.
        /// </summary>
        public UnitValueSpeed(Speed? value, string title, bool isReady = true, SpeedUnit? unit = null)
        {
            Value = value;
            Title = title;
            IsReady = isReady;
            Unit = unit;
        }
        /// <summary>
        /// Overwrites the Speed canonical unit for displaying (e.g. display m/s instead of ft/s).
        /// </summary>
        public SpeedUnit? Unit { get; }

        public bool IsReady { get; }

        public string Title { get; }

        public Speed? Value { get; }
    }
}
