/*
 * Immutable holder for a nullable torque with its title and ready flag; when only a value and
 * title are given, the entry is ready and Decimals stays null.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValueTorque : IUnitValue<Torque?>
    {
        public UnitValueTorque(Torque? value, string title, bool isReady = true, int? decimals = null)
        {
            Value = value;
            Title = title;
            IsReady = isReady;
            Decimals = decimals;
        }

        public bool IsReady { get; }

        public string Title { get; }

        public Torque? Value { get; }

        public int? Decimals { get; }
    }
}
