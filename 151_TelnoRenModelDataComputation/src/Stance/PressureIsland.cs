namespace TelnoRen.Model.DataComputation.Stance
{
    using System.Collections.Generic;
    using System.Linq;
    using TelnoRen.Collect.Interfaces.Structures;

    /// <summary>Pressure island</summary>
    public class PressureIsland : IPressureIsland
    {
        private readonly List<CellSample> _samples;

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureIsland" /> class.
        /// </summary>
        public PressureIsland()
        {
            _samples = new List<CellSample>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureIsland" /> class.
        /// </summary>
        /// <param name="cells">The cells.</param>
        public PressureIsland(IEnumerable<CellSample> cells)
        {
            // The cells are copied into a new list, so later changes to the source sequence do not
            // reach this island.
            _samples = cells.ToList();
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets the samples.
        /// </summary>
        public IList<CellSample> Samples
        {
            get { return _samples; }
        }

        /// <summary>
        /// Overrides the default Equals method comparing Ids.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>Whether this island is equal to the comparison object (same id).</returns>
        public override bool Equals(object obj)
        {
            // Equality and hash use only Id, so islands with different cells but the same Id are
            // equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Id.Equals(((PressureIsland)obj).Id);
        }

        /// <summary>
        /// Uses the Id as the hash code for this island.
        /// </summary>
        /// <returns>The id's hash code.</returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
