/*
 * Immutable sample pairing one quantity with its time offset.
 */
using System;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

public sealed record QuantityTimeSample(IQuantity Value, TimeSpan Time) : IMetricTimeSample;
