using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Helpers
{
    /// <summary>
    /// Orders camera views, clips or sources by a preferred camera-angle order. The angle enums of
    /// the capture side (MelraLin.Collect.Core.Video) and of the domain model
    /// (MelraLin.MotionCatalyst.DomainModel.Video) share their values, so an item's angle and the
    /// preferred order may use either enum: angles are matched by value.
    /// </summary>
    public static class CameraAngleSorter
    {
        /// <summary>
        /// Position of the angle in the preferred order; an angle the order does not list ranks
        /// after every listed one.
        /// </summary>
        public static int GetAngleOrderRank<TAngle, TOrder>(TAngle angle, IEnumerable<TOrder> preferredOrder)
            where TAngle : struct, Enum
            where TOrder : struct, Enum
        {
            if (preferredOrder is null) return int.MaxValue;

            var value = Convert.ToInt64(angle);
            var index = 0;
            foreach (var ordered in preferredOrder)
            {
                if (Convert.ToInt64(ordered) == value) return index;
                index++;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// The items whose angle is one of the allowed angles, in the order the angles are given
        /// (items at the same angle keep their order); items at any other angle are left out.
        /// </summary>
        public static List<T> SortObjectsByAngleOrder<T, TAngle, TOrder>(this IEnumerable<T> items,
            Func<T, TAngle> angleSelector, params TOrder[] allowedAngles)
            where TAngle : struct, Enum
            where TOrder : struct, Enum
        {
            return items
                .Select(item => (item, rank: GetAngleOrderRank(angleSelector(item), allowedAngles)))
                .Where(v => v.rank != int.MaxValue)
                .OrderBy(v => v.rank)
                .Select(v => v.item)
                .ToList();
        }

        /// <summary>
        /// All items, those at the preferred angles first in the order the angles are given, the
        /// rest after them; items of equal rank are ordered by the tie-breaker (ordinal), then keep
        /// their order.
        /// </summary>
        public static IList<T> SortObjectsByAngleOrderStable<T, TAngle, TOrder>(IEnumerable<T> items,
            Func<T, TAngle> angleSelector, Func<T, string> tieBreaker, IEnumerable<TOrder> preferredOrder)
            where TAngle : struct, Enum
            where TOrder : struct, Enum
        {
            var order = preferredOrder?.ToArray() ?? Array.Empty<TOrder>();
            return items
                .OrderBy(item => GetAngleOrderRank(angleSelector(item), order))
                .ThenBy(tieBreaker, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The camera angle a clip's angle text or name stands for (see
        /// <see cref="CameraAngleNameParseHelper.ParseCameraAngle"/>).
        /// </summary>
        public static CameraAngleEnum ParseCameraAngle(this string angleName) =>
            CameraAngleNameParseHelper.ParseCameraAngle(angleName);
    }
}
