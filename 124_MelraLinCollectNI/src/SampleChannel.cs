/*
 * Pairs a channel index with its time-stamped samples. The parameterless constructor leaves
 * Samples null until it is assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.NI;

internal class SampleChannel<TSample>
{
    public SampleChannel(int channelIndex, IList<TimeSample<TSample>> samples)
    {
        Index = channelIndex;
        Samples = samples;
    }

    public SampleChannel()
    { }

    public int Index { get; set; }
    public IList<TimeSample<TSample>> Samples { get; set; }
}
