/*
 * Turns an existing capture source into a live analysis source that shares its device info and
 * buffer, so both read the same stream. Only force plate and pressure pad sources are converted;
 * any other source gives null.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Capture;
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Live
{
    public static class AnalysisLiveSourceFromCaptureSourceFactory
    {
        public static IAnalysisLiveSource? Create(ICaptureModelSource captureModelSource)
        {
            ArgumentNullException.ThrowIfNull(captureModelSource);

            // A missing buffer throws, with the source attached to the exception data under "fp"
            // (or "pp" below).
            if (captureModelSource is CaptureModelSourceForcePlate fpSource)
            {
                return new AnalysisLiveSourceForcePlate(
                    fpSource.DeviceWithInfo,
                    fpSource.Buffer ?? throw new InvalidOperationException("Capture source does not have valid buffer")
                        .AddData(fpSource, "fp"));
            }

            if (captureModelSource is CaptureModelSourcePressurePad ppSource)
            {
                return new AnalysisLiveSourcePressurePad(
                    ppSource.DeviceWithInfo,
                    ppSource.Buffer ?? throw new InvalidOperationException("Capture source does not have valid buffer")
                        .AddData(ppSource, "pp"));
            }

            // Callers must handle null for unsupported source types.
            return null;
        }
    }
}
