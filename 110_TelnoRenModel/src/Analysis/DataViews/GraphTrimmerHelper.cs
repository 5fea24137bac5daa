/*
 * Chooses the time window a graph is trimmed to, from the first and last bookmark times padded per
 * sport. TimeInterval.Zero is returned when the bookmarks are null or empty, when an end bookmark
 * has no time, when the sport is unset, or when the sport is neither kettlebell swing nor indoor
 * golf.
 */
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Types;
using System.Linq;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Types;
using DynamicData.Kernel;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Analysis.DataViews
{
    public static class GraphTrimmerHelper
    {
        public static TimeInterval GetTrimmingTimeInterval(Bookmarks bookmarks, Optional<SportEnum> sport)
        {
            var bookmarkStart = bookmarks?.FirstOrDefault()?.Time;
            var bookmarkEnd = bookmarks?.LastOrDefault()?.Time;

            if (bookmarkStart == null || bookmarkEnd == null || !sport.HasValue)
            {
                return TimeInterval.Zero;
            }

            switch (sport.Value)
            {
                case SportEnum.KettlebellSwing:
                    return new TimeInterval(
                        (bookmarkStart.Value - Durations.KettlebellSwingFrontPadding).TrimNegativeTime(),
                        bookmarkEnd.Value + Durations.KettlebellSwingBackPadding);

                // The golf window ends 200 ms later than the swing window, and its start is not
                // passed through TrimNegativeTime.
                case SportEnum.IndoorGolf:
                    return new TimeInterval(
                        (bookmarkStart.Value - Durations.KettlebellSwingFrontPadding),
                        bookmarkEnd.Value + Durations.KettlebellSwingBackPadding + 200.ms());
            }

            return TimeInterval.Zero;
        }

    }
}
