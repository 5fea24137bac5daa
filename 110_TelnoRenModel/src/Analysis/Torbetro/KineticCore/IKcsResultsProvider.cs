/*
 * Contract for a provider tagged with a SportMode whose method returns AnalysisResults from given
 * results, a model factory, timestamps and settings.
 */
using System;
using System.Collections.Generic;
using KineticCore.DataTypes;
using TelnoRen.Model.Analysis.Data;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

public interface IKcsResultsProvider
{
    SportMode SportMode { get; }
    AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, global::KineticCore.Models.IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, MotionCatalyst.Settings.ISettingsModel settingsModel);
}
