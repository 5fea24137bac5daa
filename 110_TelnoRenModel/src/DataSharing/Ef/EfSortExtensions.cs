/*
 * Turns a list of sort criteria into an ordered Take query. Each entry with both Type and
 * Orientation set selects a key expression for its criterion. The first usable entry starts the
 * ordering, and each later one chains a secondary ordering onto it, so list position sets sort
 * priority. Entries missing either value are skipped, and unsupported types throw
 * NotSupportedException.
 */
using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions.DataSharingDefinition.CriteriaComposition;

namespace TelnoRen.Model.DataSharing.Ef;

public static class EfSortExtensions
{
    /// <summary>
    /// Returns the query unchanged for a null or empty list, and also when no entry has both Type
    /// and Orientation set.
    /// </summary>
    public static IQueryable<Take> ApplySort(this IQueryable<Take> query, List<SortComposition> sorts)
    {
        if (sorts == null || sorts.Count == 0)
        {
            return query;
        }

        // Null until the first usable sort, which must begin with OrderBy. Every later sort must
        // use ThenBy, because calling OrderBy again would replace the earlier ordering.
        IOrderedQueryable<Take>? orderedQuery = null;

        foreach (SortComposition sort in sorts)
        {
            if (sort.Type is not null && sort.Orientation is not null)
            {
                // Selectors are expression trees returning object, so value-type keys are boxed.
                // Null Stats, UserWeight or Club values fall back to 0 or an empty string, so
                // those takes sort as if the value were zero or empty. Boolean keys put false
                // before true when ascending.
                Expression<Func<Take, object>> keySelector = sort.Type switch
                {
                    // Base properties
                    CriteriaItemEnum.Date => take => take.Date,
                    CriteriaItemEnum.Activity => take => take.Activity,

                    // Stats section
                    CriteriaItemEnum.Played => take => take.Stats != null ? take.Stats.PlayedBack : 0,
                    CriteriaItemEnum.Opened => take => take.Stats != null ? take.Stats.Opened : 0,
                    CriteriaItemEnum.Shared => take => take.Stats != null ? take.Stats.Shared : 0,
                    CriteriaItemEnum.Uploaded => take => take.Stats != null ? take.Stats.Uploaded : 0,
                    CriteriaItemEnum.Exported => take => take.Stats != null ? take.Stats.Exported : 0,

                    // Main data section
                    CriteriaItemEnum.Rating => take => (int)take.Rating,
                    CriteriaItemEnum.Frames => take => take.Data.Videos.Count,
                    CriteriaItemEnum.BrainUserWeight => take =>
                        take.UserWeight.HasValue
                        ? take.UserWeight.Value.Kilograms
                        : 0,
                    CriteriaItemEnum.ClubType => take =>
                        take.Club != null
                            ? take.Club.Name
                            : "",
                    CriteriaItemEnum.Comments => take => take.Rating,
                    CriteriaItemEnum.Notes => take => take.Comment ?? string.Empty,

                    // Data section
                    CriteriaItemEnum.Calibration => take => take.DataVisualsCalibrationHistories.Any(),
                    CriteriaItemEnum.LensCalibration => take => take.DataVisualsCalibrationHistories.Any(),
                    CriteriaItemEnum.LensCorrection => take => take.Data.Videos.Any(v => v.LensIntrinsicsCorrection != null),
                    CriteriaItemEnum.MotionCapture => take => take.Data.MotionCaptures.Any(),
                    CriteriaItemEnum.LaunchMonitor => take => take.Data.LaunchMonitor != null,
                    CriteriaItemEnum.ForceCalibration => take => take.Data.ForcePlates.Any(),
                    CriteriaItemEnum.PressureCalibration => take => take.Data.PressurePads.Any(),
                    CriteriaItemEnum.SensorPlateCalibration => take => take.Data.SensorPlate != null,

                    // Flag section
                    CriteriaItemEnum.BookmarksSystem => take => take.Bookmarks.Any(),
                    CriteriaItemEnum.HasNotes => take => !string.IsNullOrEmpty(take.Comment),
                    CriteriaItemEnum.BookmarksCustom => take => take.Bookmarks.Any(b => !b.IsDefault),
                    CriteriaItemEnum.BookmarksDefault => take => take.Bookmarks.Any(b => b.IsDefault),
                    CriteriaItemEnum.ClubFilter => take => take.Club != null,
                    CriteriaItemEnum.Favorite => take => take.Favorite,
                    CriteriaItemEnum.IsLeftHanded => take => take.Data.IsLeftHanded,

                    _ => throw new NotSupportedException($"Sorting by '{sort.Type}' is not supported.")
                };

                // Any orientation other than Ascending is treated as descending.
                bool ascending = sort.Orientation == SortOrientationEnum.Ascending;
                // For example, [Date ascending, Rating descending] becomes
                // OrderBy(Date).ThenByDescending(Rating).
                orderedQuery = orderedQuery is null
                    ? ascending
                        ? query.OrderBy(keySelector)
                        : query.OrderByDescending(keySelector)
                    : ascending
                        ? orderedQuery.ThenBy(keySelector)
                        : orderedQuery.ThenByDescending(keySelector);
            }
        }

        // Falls back to the original query when every entry was skipped.
        return orderedQuery ?? query;
    }
}
