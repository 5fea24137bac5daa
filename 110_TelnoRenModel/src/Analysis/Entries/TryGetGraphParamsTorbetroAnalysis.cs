/*
 * Defines a delegate shape for an analysis lookup that may or may not return an array of graph
 * parameter sets.
 */
using MelraLin.DomainModel.Core;
using UnitsNet;

// ReSharper disable InconsistentNaming

using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Callers may omit chartType, which then arrives as an Optional holding no value.
/// </summary>
public delegate Optional<GraphParams[]> TryGetGraphParamsTorbetroAnalysis(
        SportEnum sport,
        ActivityEnum activity,
        Optional<Mass> personWeight,
        bool isLeftHanded,
        Optional<ChartTypeEnum> chartType = default(Optional<ChartTypeEnum>)
        );
