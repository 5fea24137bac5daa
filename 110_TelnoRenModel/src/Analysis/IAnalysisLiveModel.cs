using System;
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.Utils.Rx;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    public interface IAnalysisLiveModel : IDisposable
    {
        INonBlockingObservable<bool> IsRunning { get; }

        /// <summary>
        /// Start streaming analysis from provider(s).
        /// </summary>
        /// <param name="sources">Sources to analyze.</param>
        void Start(IReadOnlyCollection<IAnalysisLiveSource> sources);

        /// <summary>
        /// Stops the live analysis.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Returns an empty Optional when no value can be made. Each side's plot asks separately,
    /// through isLeftPlot.
    /// </summary>
    public delegate Optional<IUnitValue[]> TryCreateValue(bool isLeftPlot, SportEnum sport, GraphStats graphStats,
        Bookmarks bookmarks, Optional<Mass> personWeight);

    /// <summary>
    /// Start begins feeding data, and disposing the returned handle stops that source.
    /// </summary>
    public interface IAnalysisLiveSource
    {
        IDisposable Start();
    }

    public delegate Optional<GraphParams> TryGetGraphParams(IForcePlateViewBase forcePlateView, SportEnum sport,
        Bookmarks bookmarks, Optional<Mass> personWeight);

    /// <summary>
    /// Takes a handedness flag, unlike the force-plate delegate, because Torbetro baseball analysis
    /// depends on batting side.
    /// </summary>
    public delegate Optional<GraphParams> TryGetGraphParamsTorbetroAnalysis(
        ITorbetroForceAnalysis forceAnalysis,
        SportEnum sport,
        Bookmarks bookmarks,
        Optional<Mass> personWeight,
        bool isLeftHanded);


    /// <summary>
    /// Its only member is a device layout problem, which matches the layout checks done before
    /// analysis.
    /// </summary>
    public enum LiveAnalysisFailureEnum
    {
        DeviceLayoutConfigurationProblem,
    }
}
