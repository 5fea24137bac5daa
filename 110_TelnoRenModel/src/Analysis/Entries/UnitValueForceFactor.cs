/*
 * Immutable pairing of a nullable force factor with its title, set once in the constructor.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValueForceFactor : IUnitValue
    {
        public UnitValueForceFactor(double? value, string title)
        {
            Value = value;
            Title = title;
        }

        public string Title { get; }

        public double? Value { get; }
    }
}
