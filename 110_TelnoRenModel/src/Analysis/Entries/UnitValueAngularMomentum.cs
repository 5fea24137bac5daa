/*
 * An immutable holder that pairs a nullable angular momentum with a display title, a readiness
 * flag and an optional decimal count, all fixed at construction.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

namespace TelnoRen.Model.Analysis.Entries
{
    /// <summary>
    /// Carries an angular momentum with a title, like UnitValueTorque for torques.
    /// </summary>
    public sealed class UnitValueAngularMomentum : IUnitValue<AngularMomentumValue?>
    {
        /// <summary>
        /// With only a value and a title, the result is ready and has no decimal count.
        /// </summary>
        public UnitValueAngularMomentum(AngularMomentumValue? value, string title, bool isReady = true, int? decimals = null)
        {
            Value = value;
            Title = title;
            IsReady = isReady;
            Decimals = decimals;
        }

        public bool IsReady { get; }

        public string Title { get; }

        public AngularMomentumValue? Value { get; }

        public int? Decimals { get; }
    }
}
