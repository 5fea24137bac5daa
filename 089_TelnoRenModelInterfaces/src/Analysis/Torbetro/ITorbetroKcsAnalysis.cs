/*
 * Contract exposing analysis results and a busy flag as observable streams.
 */
using System;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Interfaces.Analysis.Torbetro;

public interface ITorbetroKcsAnalysis
{
    IObservable<IAnalysisResults> AnalysisResults { get; }

    IObservable<bool> IsBusy { get; }
}
