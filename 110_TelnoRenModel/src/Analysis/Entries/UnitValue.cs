/*
 * Immutable holder for a nullable number with its title, ready flag and the decimals to show;
 * isReady defaults to true.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValue : IUnitValue<double?>
    {
        public UnitValue(double? value, int decimals, string title, bool isReady = true)
        {
            Value = value;
            Title = title;
            IsReady = isReady;
            Decimals = decimals;
        }
        public int Decimals { get; }

        public bool IsReady { get; }

        public string Title { get; }

        public double? Value { get; }
    }
}
