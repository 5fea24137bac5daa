/*
 * Turns stored restrictions on takes into WHERE conditions on an HqlQueryBuilder<Take>, with
 * clauses written against the take alias e. ApplyRestriction maps the operator enum to HQL text,
 * picks a criteria handler by criteria type, lets it build the clause and possibly a parameter
 * value, and passes both to Where. Two more extensions add fixed conditions: one excludes listed
 * take ids, the other excludes takes with a matching TakeCollect row at stage 2. Each method
 * returns the builder it received, so calls can be chained.
 */
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.DataSharing.Criteria;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Persistence.DB;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Hql
{
    public static class HqlRestrictionExtensions
    {
        public static HqlQueryBuilder<Take> ApplyRestriction(
            this HqlQueryBuilder<Take> builder,
            DataSharingDefinition.CriteriaComposition.RestrictionComposition restriction)
        {
            // A restriction missing its type, operator or value is skipped without error and adds
            // no condition.
            if (restriction.Type is null || restriction.Operator is null || restriction.Value is null)
                return builder;

            // Handlers read the value with JsonElement getters, so any other runtime type is
            // rejected up front.
            if (restriction.Value is not JsonElement jsonValue)
                throw new ArgumentException("Restriction value must be a JsonElement.");

            // Handler and operator are resolved before anything is built, so an unsupported
            // criteria type or operator throws NotSupportedException and the builder is left
            // unchanged.
            var handler = GetCriteriaHandler(restriction.Type.Value);
            string operatorString = restriction.Operator.Value.ToHqlOperator();

            // Boolean handlers ignore operatorString: the JSON true or false alone decides whether
            // the clause is kept or inverted, so NotEqual with true yields the same clause as
            // Equal with true.
            var clause = handler.BuildClause(operatorString, jsonValue, out object? parameterValue);

            // Boolean handlers set the value to null because their clause has no placeholder, so
            // it is added on its own; any other value is bound under the handler's parameter name.
            if (parameterValue is not null)
                builder.Where(clause, handler.ParamName, parameterValue);
            else
                builder.Where(clause);

            return builder;
        }

        /// <summary>
        /// A new handler is created per call, so each restriction in one query gets its own
        /// parameter name; unlisted criteria types throw NotSupportedException.
        /// </summary>
        private static ICriteriaHandler GetCriteriaHandler(CriteriaItemEnum criteriaType)
        {
            // For false, boolean texts are inverted by replacement with EXISTS checked before IS
            // NOT NULL, so TakeIsween with false gives (NOT EXISTS (... v.ForceVectorCalibration
            // IS NOT NULL)) and the inner test stays as written. Plain properties such as
            // e.Favorite get = true or = false appended. TakeCameraAngle holds {0}, so with Like
            // and "front" the test lands inside the EXISTS as v.Angle LIKE :param_… bound to
            // %front%, matching a take if any of its clips matches.
            ICriteriaHandler handler = criteriaType switch
            {
                // Boolean / EXISTS / count-based boolean
                CriteriaItemEnum.TakeIsFavorite =>
                    new BooleanCriteriaHandler("e.Favorite"),

                CriteriaItemEnum.TakeIsween =>
                    new BooleanCriteriaHandler("(EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.ForceVectorCalibration IS NOT NULL))"),

                CriteriaItemEnum.TakeHasDataVisualsCalibrationHistories =>
                    new BooleanCriteriaHandler("(e.DataVisualsCalibrationHistories IS NOT EMPTY)"),

                CriteriaItemEnum.TakeHasLensIntrinsicsCorrection =>
                    new BooleanCriteriaHandler("(EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.LensIntrinsicsCorrection IS NOT EMPTY))"),

                CriteriaItemEnum.TakeHasMotionCaptures =>
                    new BooleanCriteriaHandler("(EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.HardwareData.MotionCaptures IS NOT EMPTY))"),

                CriteriaItemEnum.TakeHasLaunchMonitor =>
                    new BooleanCriteriaHandler("(e.Data.LaunchMonitor IS NOT NULL)"),

                CriteriaItemEnum.TakeHasForcePlates =>
                    new BooleanCriteriaHandler("(e.Data.ForcePlates IS NOT EMPTY)"),

                CriteriaItemEnum.TakeHasPressurePads =>
                    new BooleanCriteriaHandler("(e.Data.PressurePads IS NOT EMPTY)"),

                CriteriaItemEnum.TakeHasSensorPlate =>
                    new BooleanCriteriaHandler("(e.Data.SensorPlate IS NOT NULL)"),

                CriteriaItemEnum.TakeHasBookmarks =>
                    new BooleanCriteriaHandler("(EXISTS (FROM Bookmark b WHERE b.Take = e))"),

                CriteriaItemEnum.TakeHasUserBookmarks =>
                    new BooleanCriteriaHandler("(EXISTS (FROM Bookmark b WHERE b.Take = e AND b.IsDefault = false))"),

                CriteriaItemEnum.TakeHasOnlyOneDefaultBookmark =>
                    new BooleanCriteriaHandler("(EXISTS (FROM Bookmark b WHERE b.Take = e AND b.IsDefault = true AND (SELECT COUNT(b2) FROM Bookmark b2 WHERE b2.Take = e AND b2.IsDefault = true) = 1))"),

                CriteriaItemEnum.TakeHasClub =>
                    new BooleanCriteriaHandler("(e.Club IS NOT NULL)"),

                CriteriaItemEnum.TakeWithComment =>
                    new BooleanCriteriaHandler("(e.Comment IS NOT NULL AND e.Comment <> '')"),

                CriteriaItemEnum.TakeIsLeftHanded =>
                    new BooleanCriteriaHandler("e.Data.IsLeftHanded"),

                // Plain strings
                CriteriaItemEnum.TakeComment =>
                    new StringCriteriaHandler("e.Comment"),

                CriteriaItemEnum.TakeClubName =>
                    new StringCriteriaHandler("e.Club.Name"),

                // A take matches if any one of its clips' angles matches.
                CriteriaItemEnum.TakeCameraAngle =>
                    new StringCriteriaHandler("(EXISTS (FROM VideoClip v WHERE v.HardwareData.Take = e AND v.Angle {0}))"),

                // Enums
                CriteriaItemEnum.TakeRating =>
                    new EnumCriteriaHandler<RatingEnum>("e.Rating"),

                CriteriaItemEnum.TakeActivity =>
                    new EnumCriteriaHandler<ActivityEnum>("e.Activity"),

                // Numeric (int)
                CriteriaItemEnum.TakeNumberOfPlayedBack =>
                    new IntNumericCriteriaHandler("e.Stats.PlayedBack"),

                CriteriaItemEnum.TakeNumberOfOpened =>
                    new IntNumericCriteriaHandler("e.Stats.Opened"),

                CriteriaItemEnum.TakeNumberOfShared =>
                    new IntNumericCriteriaHandler("e.Stats.Shared"),

                CriteriaItemEnum.TakeNumberOfUploaded =>
                    new IntNumericCriteriaHandler("e.Stats.Uploaded"),

                CriteriaItemEnum.TakeNumberOfExported =>
                    new IntNumericCriteriaHandler("e.Stats.Exported"),

                CriteriaItemEnum.TakeNumberOfRatings =>
                    new IntNumericCriteriaHandler("e.Stats.RatingsCount"),

                CriteriaItemEnum.TakeNumberOfVideos =>
                    new IntNumericCriteriaHandler("SIZE(e.Data.Video)"),

                // DateTime
                CriteriaItemEnum.TakeDate =>
                    new DateTimeCriteriaHandler("e.Date"),

                // Double
                CriteriaItemEnum.TakeUserWeight =>
                    new DoubleNumericCriteriaHandler("e.UserWeight"),

                _ => throw new NotSupportedException($"Criteria '{criteriaType}' is not supported.")
            };

            return handler;
        }


        public static HqlQueryBuilder<Take> ApplyAlreadySelectedTakes(
            this HqlQueryBuilder<Take> builder,
            List<int> alreadySelectedTakes)
        {
            // An empty list returns early because NOT IN () is not valid HQL.
            if (alreadySelectedTakes.Count == 0)
                return builder;

            // The ids are written into the text instead of bound; for ids 3 and 7 the condition is
            // e.id NOT IN (3,7).
            builder.Where("e.id NOT IN (" + string.Join(",", alreadySelectedTakes) + ") ");
            return builder;
        }

        public static HqlQueryBuilder<Take> ApplyNotYetUploaded(
            this HqlQueryBuilder<Take> builder)
        {
            // Keeps a take only when no TakeCollect row shares its id with Stage equal to 2; no
            // parameter is needed.
            builder.Where(" (NOT EXISTS (SELECT tc FROM TakeCollect tc WHERE tc.id = e.id AND tc.Stage = 2)) ");
            return builder;
        }
    }
}
