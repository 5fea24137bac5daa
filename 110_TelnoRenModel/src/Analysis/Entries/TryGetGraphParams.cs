/*
 * Delegate type giving optional graph parameter arrays from a force plate view, sport, activity
 * and weight; an omitted chartType has no value.
 */
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries;

public delegate Optional<GraphParams[]> TryGetGraphParams(
    IForcePlateViewBase forcePlateView,
    SportEnum sport,
    ActivityEnum activity,
    Optional<Mass> personWeight,
    Optional<ChartTypeEnum> chartType = default);
