/*
 * Converts a capture source into a live analysis source by its concrete type, reusing the capture
 * source's device info and buffer. A force plate or pressure pad capture source with a null buffer
 * throws InvalidOperationException. Any other capture type falls through to default, which for
 * this interface type is null, so callers must check the result.
 */
using System;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Analysis
{
    public static class AnalysisLiveSourceFromCaptureSourceFactory
    {
        public static IAnalysisLiveSource Create(ICaptureModelSource captureModelSource)
        {
            if (captureModelSource == null)
                throw new ArgumentNullException(nameof(captureModelSource));

            switch (captureModelSource)
            {
                case CaptureModelSourceForcePlate cmsfp:
                    return new AnalysisLiveSourceForcePlate(cmsfp.DeviceWithInfo, cmsfp.Buffer ?? 
                                    throw new InvalidOperationException("Capture source does not have valid buffer").AddVar(() => cmsfp));

                case CaptureModelSourcePressurePad cmspp:
                    return new AnalysisLiveSourcePressurePad(cmspp.DeviceWithInfo, cmspp.Buffer ??
                                    throw new InvalidOperationException("Capture source does not have valid buffer").AddVar(() => cmspp));
            }

            return default(IAnalysisLiveSource);
        }
    }
}
