/*
 * Exposes force-analysis results, which may be absent, from a disposable analysis object.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Force;

using DynamicData.Kernel;
using System;
using System.Collections.Generic;

public interface ITorbetroForceAnalysis : IDisposable
{
  Optional<List<TorbetroForceAnalysisResult>> Results { get; }
}
