/*
 * Buffers force plate samples between OnMeasureStart and OnMeasureStop. Raw sample lists arrive
 * together with a zero sample, ForceSample lists are raised through DataReceived, and all raw
 * samples can be read back. SetTimeReachedTrigger registers a listener for an end time and returns
 * an IDisposable.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities;
using UnitsNet;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;


namespace MelraLin.Collect.Core {
    public interface IForcePlateDataBuffer : IBufferingDataIntervalDevice {
        void OnMeasureStart();
        void OnMeasureStop();
        void OnDataReceived(RawForceSampleList data, RawForceSample zeroSample);

        event Action<IReadOnlyList<ForceSample>> DataReceived;

        IReadOnlyCollection<RawForceSample> GetAllSamples();

        IForcePlateVersion ForcePlateVersion { get; }
        Angle RotateCcw { get; }

        IDisposable SetTimeReachedTrigger(IDataTriggerListener triggerListener, TimeSpan end);
    }
}
