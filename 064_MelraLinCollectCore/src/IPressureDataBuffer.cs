/*
 * Buffers pressure samples: OnStarted is called at the start, raw batches arrive through
 * OnDataReceived, LastDataSample raises a sample, and GetAllSamples returns a list.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;

namespace MelraLin.Collect.Core {
    public interface IPressureDataBuffer : IBufferingDataIntervalDevice {
        event Action<PressureSample>? LastDataSample;

        List<PressureSample> GetAllSamples();
        void                 OnDataReceived(IReadOnlyList<RawPressureSample> samplesRaw);
        void                 OnStarted();
    }
}
