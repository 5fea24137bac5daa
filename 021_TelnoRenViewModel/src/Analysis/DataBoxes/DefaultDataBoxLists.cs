/*
 * Holds the two fixed default lists of data box types, one for the live state and one for the
 * playback state; each list is built once when the class is first used and shared by every caller.
 */
using System.Collections.Generic;
using TelnoRen.Model.ProgramSettings.Gui;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public static class DefaultDataBoxLists
    {
        /// <summary>
        /// The live default has two entries, and its left wrist box also ends the playback list.
        /// </summary>
        public static IReadOnlyList<DataBoxType> ForLiveState { get; } = new List<DataBoxType>
        {
            DataBoxType.BarAnglesMetricsSmall,
            DataBoxType.LeftWristAnglesMetricsSmall
        };

        /// <summary>
        /// Thirteen entries, kept in this order.
        /// </summary>
        public static IReadOnlyList<DataBoxType> ForPlaybackState { get; } = new List<DataBoxType>
        {
            DataBoxType.AttackAngleMetricsSmall,
            DataBoxType.BallFlightSmall,
            DataBoxType.ImpactAlternateDataLargeMetrics,
            DataBoxType.HandPathContext,
            DataBoxType.AddressLineContext,
            DataBoxType.ImpactLineContext,
            DataBoxType.HandsAndClubPositionContext,
            DataBoxType.TempoContext,
            DataBoxType.EventTimeContext,
            DataBoxType.DualSwingLineContext,
            DataBoxType.HeightContext,
            DataBoxType.EventSpeedContext,
            DataBoxType.LeftWristAnglesMetricsSmall
        };
    }
}
