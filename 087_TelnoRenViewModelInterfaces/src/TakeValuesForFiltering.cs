using TelnoRen.Model.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces
{
    // used to send the Take-Filtering parameters to the viewmodel that controls that KnobCollection's / the ChaptersCollection State (ie. the visibilities of Knobs and Chapters)
    public sealed class TakeValuesForFiltering
    {
        /// <summary>
        /// Null means the value was not measured, so no filter is applied on it.
        /// </summary>
        public readonly Length? Carry;

        public readonly RotationalSpeed? SpinRate;

        public readonly double? SmashFactor;

        /// <summary>
        /// The parameterless form leaves all three values null, which turns filtering off.
        /// </summary>
        public TakeValuesForFiltering() { }

        public TakeValuesForFiltering(Length? carry, RotationalSpeed? spinRate, double? smashFactor)
        {
            this.Carry = carry;
            this.SpinRate = spinRate;
            this.SmashFactor = smashFactor;

        }
    }
}
