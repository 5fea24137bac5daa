/*
 * Holds two playback analyses, A and B, each with an optional active take analysis and an entries
 * model, and TryGetAnalysis returns an Optional for a given view port.
 */
using System;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisPlaybackModel : IDisposable
{
    IObservable<Optional<ITakeAnalysis>> ActiveAnalysisA { get; }

    IObservable<Optional<ITakeAnalysis>> ActiveAnalysisB { get; }

    IAnalysisEntriesModel ActiveAnalysisEntriesModelA { get; }

    IAnalysisEntriesModel ActiveAnalysisEntriesModelB { get; }

    Optional<ITakeAnalysis> TryGetAnalysis(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort);
}
