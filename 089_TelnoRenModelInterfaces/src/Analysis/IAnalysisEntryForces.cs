using System;
using System.Reactive.Disposables;
using MelraLin.Collect.Core.ForcePlate;
using DynamicData.Kernel;

namespace TelnoRen.Model.Interfaces.Analysis
{
    /// <summary>
    /// encapsulates forces
    /// </summary>
    public interface IAnalysisEntryForces : IAnalysisEntry, IDisposable, ICancelable
    {
        /// <summary>
        /// observable for forces
        /// </summary>
        IObservable<Optional<ForceSampleV2List>> ForceData { get; }
    }
}
