using System.Collections.Generic;

namespace TelnoRen.Collect.Interfaces.Structures
{
    /// <summary>
    /// A group of pressure cells that belong together, found within one pressure frame.
    /// </summary>
    public interface IPressureIsland
    {
        /// <summary>
        /// Collection of mapping cell samples that represent a collection of cells.
        /// </summary>
        IList<CellSample> Samples { get; }

        /// <summary>
        /// This is used to the order in which the islands where parsed from the origional collection.
        /// Use to view a order representation of our Islands.
        /// </summary>
        int Id { get; set; }
    }
}
