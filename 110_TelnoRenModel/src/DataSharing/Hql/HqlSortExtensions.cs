/*
 * Adds ORDER BY terms to an HqlQueryBuilder<Take> from a list of sort entries, one term per usable
 * entry, in list order. Each criteria type maps to an HQL expression over the alias e. Boolean
 * criteria are wrapped in CASE WHEN … THEN 1 ELSE 0 END so they yield a number that can be
 * ordered, and ascending then puts takes without the feature first. ToHqlOrder supplies the
 * direction, and the same builder is returned for chaining.
 */
using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Model.DataSharing.Hql
{
    public static class HqlSortExtensions
    {
        public static HqlQueryBuilder<Take> ApplySort(
            this HqlQueryBuilder<Take> builder,
            List<DataSharingDefinition.CriteriaComposition.SortComposition> sorts)
        {
            // A null list adds no ordering, and an empty one adds none through the loop.
            if (sorts == null)
                return builder;

            foreach (var sort in sorts)
            {
                // Entries lacking a type or an orientation are skipped one by one rather than
                // treated as errors.
                if (sort.Type == null || sort.Orientation == null)
                    continue;

                // An unsupported type throws NotSupportedException mid-loop, after OrderBy has
                // already been called for earlier entries. A take can have several clips, so
                // TakeCameraAngle sorts by the smallest of their angles, and a take with no clips
                // gets NULL from the subquery. TakeHasOnlyOneDefaultBookmark yields 1 only when
                // the count of default bookmarks is exactly 1.
                string propertyPath = sort.Type switch
                {
                    CriteriaItemEnum.TakeDate => "e.Date",
                    CriteriaItemEnum.TakeNumberOfPlayedBack => "e.Stats.PlayedBack",
                    CriteriaItemEnum.TakeNumberOfOpened => "e.Stats.Opened",
                    CriteriaItemEnum.TakeNumberOfShared => "e.Stats.Shared",
                    CriteriaItemEnum.TakeNumberOfUploaded => "e.Stats.Uploaded",
                    CriteriaItemEnum.TakeNumberOfExported => "e.Stats.Exported",
                    CriteriaItemEnum.TakeNumberOfRatings => "e.Stats.RatingsCount",
                    CriteriaItemEnum.TakeNumberOfVideos => "SIZE(e.Data.Video)",
                    CriteriaItemEnum.TakeUserWeight => "e.UserWeight",
                    CriteriaItemEnum.TakeClubName => "e.Club.Name",
                    CriteriaItemEnum.TakeActivity => "e.Activity",
                    CriteriaItemEnum.TakeRating => "e.Rating",
                    CriteriaItemEnum.TakeCameraAngle => "(SELECT MIN(v.Angle) FROM VideoClip v WHERE v.HardwareData.Take = e)",

                    // Textual
                    CriteriaItemEnum.TakeComment => "e.Comment",

                    // Booleans
                    CriteriaItemEnum.TakeIsween =>
                        "(CASE WHEN EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.ForceVectorCalibration IS NOT NULL) THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasDataVisualsCalibrationHistories =>
                        "(CASE WHEN e.DataVisualsCalibrationHistories IS NOT EMPTY THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasLensIntrinsicsCorrection =>
                        "(CASE WHEN EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.LensIntrinsicsCorrection IS NOT EMPTY) THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasMotionCaptures =>
                        "(CASE WHEN EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.HardwareData.MotionCaptures IS NOT EMPTY) THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasLaunchMonitor =>
                        "(CASE WHEN e.Data.LaunchMonitor IS NOT NULL THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasForcePlates =>
                        "(CASE WHEN e.Data.ForcePlates IS NOT EMPTY THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasPressurePads =>
                        "(CASE WHEN e.Data.PressurePads IS NOT EMPTY THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasSensorPlate =>
                        "(CASE WHEN e.Data.SensorPlate IS NOT NULL THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasBookmarks =>
                        "(CASE WHEN EXISTS (FROM Bookmark b WHERE b.Take = e) THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasUserBookmarks =>
                        "(CASE WHEN EXISTS (FROM Bookmark b WHERE b.Take = e AND b.IsDefault = false) THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasOnlyOneDefaultBookmark =>
                        "(CASE WHEN (SELECT COUNT(b) FROM Bookmark b WHERE b.Take = e AND b.IsDefault = true) = 1 THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeHasClub =>
                        "(CASE WHEN e.Club IS NOT NULL THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeWithComment =>
                        "(CASE WHEN (e.Comment IS NOT NULL AND e.Comment <> '') THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeIsFavorite =>
                        "(CASE WHEN e.Favorite = true THEN 1 ELSE 0 END)",
                    CriteriaItemEnum.TakeIsLeftHanded =>
                        "(CASE WHEN e.Data.IsLeftHanded = true THEN 1 ELSE 0 END)",

                    _ => throw new NotSupportedException($"Sorting by '{sort.Type}' is not supported.")
                };

                // Expression and direction go to OrderBy as one string; for TakeDate with
                // Descending it is e.Date DESC.
                builder.OrderBy($"{propertyPath} {sort.Orientation.Value.ToHqlOrder()}");
            }

            return builder;
        }

        /// <summary>
        /// Any orientation value other than Descending sorts ascending.
        /// </summary>
        private static string ToHqlOrder(this SortOrientationEnum orientation) =>
            orientation == SortOrientationEnum.Descending ? "DESC" : "ASC";
    }
}
