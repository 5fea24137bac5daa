/*
 * Contract for a live analysis model: Start receives the force plates and pressure pads, each
 * paired with its data buffer; Stop ends the session; IsRunning reports the running state as a
 * non-blocking observable.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Analysis
{
    public interface ILiveAnalysisModel : IAnalysisEntriesModel, IDisposable
    {
        void Start(IEnumerable<(ForcePlateInfo forcePlate, IForcePlateDataBuffer forceBuffer)> forcePlates,
            IEnumerable<(PressurePadInfo pp, PressurePadIdentifier padIdentifier, IPressureDataBuffer pressureBuffer)> pressurePads);

        void Stop();

        INonBlockingObservable<bool> IsRunning { get; }
    }
}
