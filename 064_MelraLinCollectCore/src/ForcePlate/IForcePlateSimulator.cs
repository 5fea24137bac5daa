/*
 * Produces simulated channel values for a given elapsed time.
 */
using System;

namespace MelraLin.Collect.Core.ForcePlate {
    public interface IForcePlateSimulator {
        float[] GetChannels(TimeSpan elapsed);
    }
}
