/*
 * Immutable pairing of a nullable force reading with its title, both fixed at construction, with
 * no ready flag.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValueForce : IUnitValue
    {
        public UnitValueForce(double? value, string title)
        {
            Value = value;
            Title = title;
        }

        public string Title { get; }

        public double? Value { get; }
    }
}
