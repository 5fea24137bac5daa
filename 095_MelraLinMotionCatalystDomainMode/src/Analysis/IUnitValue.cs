/*
 * A titled value; the covariant generic form adds Value, so narrower value types convert upward.
 */
using System.Security.Principal;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis
{
    public interface IUnitValue
    {
        string Title { get; }
    }

    public interface IUnitValue<out T> : IUnitValue
    {
        public T Value { get; }
    }
}
