/*
 * Turns stored data-sharing restrictions into EF Core filters on Take queries, so the filtering
 * runs in the database. ApplyRestriction reads a restriction's criteria, operator and JSON value
 * and appends filters to the query it is given. Applying several restrictions one after another
 * combines them with AND, because each Where narrows the query returned by the previous call.
 * ApplyAlreadySelectedTakes and ApplyNotYetUploaded add fixed exclusions on take ids and on upload
 * stage. None of the methods runs the query; each returns a composed IQueryable that the caller
 * enumerates later.
 */
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.DataSharing.Definitions;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Ef;

// The NanoProfiler stand-in's root namespace EF would otherwise capture EF.Functions.
using EF = Microsoft.EntityFrameworkCore.EF;

/// <summary>
/// Translates <see cref="DataSharingDefinition.CriteriaComposition.RestrictionComposition"/> entries into EF Core LINQ <c>Where</c>
/// predicates against IQueryable&lt;<see cref="Take"/>&gt;.
/// </summary>
public static class EfRestrictionExtensions
{
    /// <summary>
    /// Applies a single restriction as additional <c>Where</c> calls on the query.
    /// Unsupported criteria types throw immediately so bugs surface fast.
    /// </summary>
    public static IQueryable<Take> ApplyRestriction(this IQueryable<Take> query, DataSharingDefinition.CriteriaComposition.RestrictionComposition restriction)
    {
        // A restriction missing any of its three parts is treated as no filter, not as an error,
        // so a half-filled restriction lets every take through.
        if (restriction.Type == null || restriction.Operator == null || restriction.Value == null)
        {
            return query;
        }

        // Only a JsonElement is accepted; any other runtime type, including a plain bool, string
        // or number, is rejected rather than converted.
        if (restriction.Value is not JsonElement jVal)
        {
            throw new ArgumentException("Restriction value must be a JsonElement.");
        }

        // The null checks above guarantee that both nullable enums hold values here.
        CriteriaItemEnum criteria = restriction.Type.Value;
        OperatorTypeEnum op = restriction.Operator.Value;

        // Each case reads the JSON value with the accessor for its kind. A value of the wrong JSON
        // kind, such as a string where GetBoolean is called, throws InvalidOperationException, so
        // a malformed restriction fails here instead of filtering nothing.
        switch (criteria)
        {
            // --- Bool ---
            case CriteriaItemEnum.Favorite:
                // Boolean criteria ignore the operator entirely: the JSON true or false alone
                // picks between a filter and its complement.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Favorite)
                    : query.Where(e => !e.Favorite);
                break;

            case CriteriaItemEnum.HasForceVectorCalibration:
                // The false branch uses All over the videos, so a take with no videos counts as
                // lacking calibration, while the true branch needs at least one video that has
                // one.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.Videos.Any(v => v.ForceVectorCalibration != null))
                    : query.Where(e => e.Data.Videos.All(v => v.ForceVectorCalibration == null));
                break;

            case CriteriaItemEnum.HasDataVisualCalibration:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.DataVisualsCalibrationHistories.Any())
                    : query.Where(e => !e.DataVisualsCalibrationHistories.Any());
                break;

            case CriteriaItemEnum.HasLensIntrinsicsCorrection:
                // Same Any/All pairing as the force vector case: a take without videos falls into
                // the false branch.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.Videos.Any(v => v.LensIntrinsicsCorrection != null))
                    : query.Where(e => e.Data.Videos.All(v => v.LensIntrinsicsCorrection == null));
                break;

            case CriteriaItemEnum.HasDataVisualClips:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.MotionCaptures.Any())
                    : query.Where(e => !e.Data.MotionCaptures.Any());
                break;

            case CriteriaItemEnum.HasLaunchMonitor:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.LaunchMonitor != null)
                    : query.Where(e => e.Data.LaunchMonitor == null);
                break;

            case CriteriaItemEnum.HasRawForceData:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.ForcePlates.Any())
                    : query.Where(e => !e.Data.ForcePlates.Any());
                break;

            case CriteriaItemEnum.HasRawPressureData:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.PressurePads.Any())
                    : query.Where(e => !e.Data.PressurePads.Any());
                break;

            case CriteriaItemEnum.HasSensorPlateData:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.SensorPlate != null)
                    : query.Where(e => e.Data.SensorPlate == null);
                break;

            case CriteriaItemEnum.HasBookmarks:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Bookmarks.Any())
                    : query.Where(e => !e.Bookmarks.Any());
                break;

            case CriteriaItemEnum.HasNonDefaultBookmarks:
                // The false branch is the exact complement of the true branch: a take passes when
                // none of its bookmarks has IsDefault equal to false, which includes a take with
                // no bookmarks.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Bookmarks.Any(b => b.IsDefault == false))
                    : query.Where(e => e.Bookmarks.All(b => b.IsDefault != false));
                break;

            case CriteriaItemEnum.HasOnlyDefaultBookmarks:
                // All over an empty collection is true, so with true a take with no bookmarks at
                // all passes. With false, a take needs at least one bookmark whose IsDefault is
                // not true.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Bookmarks.All(b => b.IsDefault == true))
                    : query.Where(e => e.Bookmarks.Any(b => b.IsDefault != true));
                break;

            case CriteriaItemEnum.HasClub:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Club != null)
                    : query.Where(e => e.Club == null);
                break;

            case CriteriaItemEnum.HasComment:
                // A null Comment counts as no comment, the same as an empty one.
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Comment != null && e.Comment != "")
                    : query.Where(e => e.Comment == null || e.Comment == "");
                break;

            case CriteriaItemEnum.HasLeftHandedGolfer:
                query = jVal.GetBoolean()
                    ? query.Where(e => e.Data.IsLeftHanded)
                    : query.Where(e => !e.Data.IsLeftHanded);
                break;

            // --- String ---
            case CriteriaItemEnum.Comment:
            {
                // A JSON null gives null from GetString, which is replaced by an empty string so
                // the pattern handed to LIKE is never null.
                string val = jVal.GetString() ?? "";
                // Any operator other than Contains falls to exact equality. Contains passes val to
                // LIKE unchanged, with no wildcards added, so % and _ inside val act as wildcards,
                // and a value without them matches only a whole comment. In the equality branch a
                // null Comment never matches, even when val is empty, because the ?? fallback is
                // applied only to the LIKE branch.
                query = op == OperatorTypeEnum.Contains
                    ? query.Where(e => EF.Functions.Like(e.Comment ?? "", val))
                    : query.Where(e => e.Comment == val);
                break;
            }

            case CriteriaItemEnum.Club:
            {
                string val = jVal.GetString() ?? "";
                // Takes without a club are excluded under both operators. As with Comment,
                // Contains relies on wildcards already present in val.
                query = op == OperatorTypeEnum.Contains
                    ? query.Where(e => e.Club != null && EF.Functions.Like(e.Club.Name, val))
                    : query.Where(e => e.Club != null && e.Club.Name == val);
                break;
            }

            case CriteriaItemEnum.VideoAngle:
            {
                string val = jVal.GetString() ?? "";
                // A take matches when any one of its videos has a matching angle. A null angle is
                // compared as an empty string, so an empty val with equality selects takes that
                // have a video without an angle.
                query = op == OperatorTypeEnum.Contains
                    ? query.Where(e => e.Data.Videos.Any(v => EF.Functions.Like(v.Angle ?? "", val)))
                    : query.Where(e => e.Data.Videos.Any(v => (v.Angle ?? "") == val));
                break;
            }

            // --- Enum ---
            case CriteriaItemEnum.Rating:
            {
                // Enum.Parse ignores case, accepts numeric strings and throws ArgumentException
                // for a name that is not a RatingEnum member. Operators other than the two match
                // operators leave the query unfiltered.
                RatingEnum ratingVal = Enum.Parse<RatingEnum>(jVal.GetString() ?? "", true);
                query = op switch
                {
                    OperatorTypeEnum.ItMatches    => query.Where(e => e.Rating == ratingVal),
                    OperatorTypeEnum.ItDoesntMatch => query.Where(e => e.Rating != ratingVal),
                    _                             => query
                };
                break;
            }

            case CriteriaItemEnum.Activity:
            {
                // Parsed the same way as Rating, so an unknown activity name throws instead of
                // matching nothing.
                ActivityEnum val = Enum.Parse<ActivityEnum>(jVal.GetString() ?? "", true);
                query = op switch
                {
                    OperatorTypeEnum.ItMatches    => query.Where(e => e.Activity == val),
                    OperatorTypeEnum.ItDoesntMatch => query.Where(e => e.Activity != val),
                    _                             => query
                };
                break;
            }

            // --- Integer ---
            case CriteriaItemEnum.PlayedBack:
            {
                // GetInt32 throws if the JSON number has a fraction or falls outside the Int32
                // range. A missing Stats row counts as zero for every comparison: with ItMatches
                // and 0 such takes pass, with IsGreaterThan and 0 they do not. Unlisted operators,
                // Contains among them, leave the query as it was.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (e.Stats != null ? e.Stats.PlayedBack : 0) <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.Opened:
            {
                // Same zero-for-missing-Stats rule as PlayedBack, applied to the Opened counter.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (e.Stats != null ? e.Stats.Opened : 0) <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.Shared:
            {
                // Same pattern again for the Shared counter; a take without Stats compares as 0.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (e.Stats != null ? e.Stats.Shared : 0) <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.Uploaded:
            {
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (e.Stats != null ? e.Stats.Uploaded : 0) <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.Exported:
            {
                // Same pattern for the Exported counter; a take without Stats compares as 0.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (e.Stats != null ? e.Stats.Exported : 0) <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.Rated:
            {
                // Unlike the Rating case, which parses a member name, this compares the rating's
                // underlying integer, so the ordering operators follow the numeric values of the
                // RatingEnum members.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => (int)e.Rating == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => (int)e.Rating != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => (int)e.Rating >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => (int)e.Rating <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => (int)e.Rating >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => (int)e.Rating <= number),
                    _                                       => query
                };
                break;
            }

            case CriteriaItemEnum.TotalVideos:
            {
                // The videos are counted inside the query. For example, 0 with ItMatches selects
                // takes with no videos, and 2 with IsGreaterThan selects takes with three or more.
                int number = jVal.GetInt32();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => e.Data.Videos.Count == number),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => e.Data.Videos.Count != number),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => e.Data.Videos.Count >  number),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => e.Data.Videos.Count <  number),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => e.Data.Videos.Count >= number),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => e.Data.Videos.Count <= number),
                    _                                       => query
                };
                break;
            }

            // --- DateTime ---
            case CriteriaItemEnum.DateCreated:
            {
                // GetDateTime throws unless the value is a JSON string in an ISO 8601 form.
                // ItMatches needs exact equality, so a value carrying only a date matches only
                // takes whose Date is exactly that midnight; selecting a whole day needs the
                // ordering operators.
                DateTime dt = jVal.GetDateTime();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => e.Date == dt),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => e.Date != dt),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => e.Date >  dt),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => e.Date <  dt),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => e.Date >= dt),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => e.Date <= dt),
                    _                                       => query
                };
                break;
            }

            // --- Double ---
            case CriteriaItemEnum.UserWeightInLbs:
            {
                // Takes without a recorded weight never pass, not even with ItDoesntMatch, because
                // every branch first requires UserWeight.HasValue. dVal is compared directly with
                // the stored Kilograms value.
                double dVal = jVal.GetDouble();
                query = op switch
                {
                    OperatorTypeEnum.ItMatches              => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms == dVal),
                    OperatorTypeEnum.ItDoesntMatch          => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms != dVal),
                    OperatorTypeEnum.IsGreaterThan          => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms >  dVal),
                    OperatorTypeEnum.IsLessThan             => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms <  dVal),
                    OperatorTypeEnum.IsGreaterThanOrEqualTo => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms >= dVal),
                    OperatorTypeEnum.IsLessThanOrEqualTo    => query.Where(e => e.UserWeight.HasValue && e.UserWeight.Value.Kilograms <= dVal),
                    _                                       => query
                };
                break;
            }

            // Any CriteriaItemEnum member without a case above lands here and throws
            // NotSupportedException.
            default:
                throw new NotSupportedException($"Criteria '{criteria}' is not supported.");
        }

        // Cases that do not throw leave either a narrowed query or, for operators they do not
        // handle, the query unchanged.
        return query;
    }

    /// <summary>
    /// Excludes takes whose ids are in the given list of already selected takes.
    /// </summary>
    public static IQueryable<Take> ApplyAlreadySelectedTakes(this IQueryable<Take> query, List<int> alreadySelectedTakes)
    {
        // An empty list returns the query untouched, with no clause added.
        if (alreadySelectedTakes.Count == 0)
        {
            return query;
        }

        // The list is captured in the expression, and EF translates Contains into a membership
        // test on Id. Duplicate ids in the list change nothing.
        return query.Where(e => !alreadySelectedTakes.Contains(e.Id));
    }

    /// <summary>
    /// Constrains results to takes that have not yet been uploaded
    /// (Collect is null or Stage is not Uploaded).
    /// </summary>
    public static IQueryable<Take> ApplyNotYetUploaded(this IQueryable<Take> query)
    {
        // A take with no Collect record counts as not yet uploaded, and so does one whose Collect
        // stage is any value other than Uploaded.
        return query.Where(e => e.Collect == null || e.Collect.Stage != MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect.StageEnum.Uploaded);
    }
}
