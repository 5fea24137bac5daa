/*
 * Immutable summary of one swing: its tempo, a rhythm ratio, and facts for each swing phase.
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis {

    public class SwingFacts
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks. The dictionary reference is kept,
        /// not copied, so the caller's later edits show through IntervalFacts.
        /// </summary>
        public SwingFacts(System.TimeSpan tempo, Ratio rhythm, System.Collections.Generic.IDictionary<SwingPhases, IntervalFacts> intervalFacts)
        {
            Tempo = tempo;
            Rhythm = rhythm;
            IntervalFacts = intervalFacts;
        }

        public System.TimeSpan Tempo { get; }
        public Ratio Rhythm { get; }
        public System.Collections.Generic.IDictionary<SwingPhases, IntervalFacts> IntervalFacts { get; }
    }

}
