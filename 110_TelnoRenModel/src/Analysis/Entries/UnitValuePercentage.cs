/*
 * Immutable pairing of a nullable percentage with its title, both fixed at construction, with no
 * decimals setting.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValuePercentage : IUnitValue
    {
        public UnitValuePercentage(double? value, string title)
        {
            Value = value;
            Title = title;
        }

        public string Title { get; }

        public double? Value { get; }
    }
}
