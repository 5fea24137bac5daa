/*
 * Delegate type for a routine that builds an optional array of graph values from the sport, the
 * activity, the left and right graph stats, the bookmarks and an optional person weight.
 */
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries;

public delegate Optional<GraphValues[]> TryCreateValue(
    SportEnum sport,
    ActivityEnum activity,
    GraphStats graphStatsLeft,
    GraphStats graphStatsRight,
    BookmarkList bookmarks,
    Optional<Mass> personWeight);
