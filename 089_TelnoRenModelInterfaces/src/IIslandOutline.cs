/*
 * Outline of a pressure island, given as an enumerable sequence of SI 2D distance points.
 */
using System.Collections.Generic;
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Interfaces
{
    public interface IIslandOutline
    {
        IEnumerable<SIDistance2D> Segments { get; }
    }
}
