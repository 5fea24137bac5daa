/*
 * Wraps a device's named sample collection and builds a timeline whose duration spans the samples
 * and whose resolution is the given sample period.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;

namespace MelraLin.Collect.Core;

public sealed class DataSource<T> where T : ITimeSample
{
    private readonly TimeLine.TimeLine _timeLine;
    
    public DataSource(String deviceName, IReadOnlyCollection<T> samples, TimeSpan samplePeriod)
    {
        DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));

        // Uses enumeration order, so samples at 1 s and 4 s give a 3 s duration; an empty
        // collection throws here from LINQ's First.
        TimeSpan duration = Samples.Last().Time - Samples.First().Time;
        _timeLine = new(deviceName)
        {
            Duration = duration,
            Resolution = samplePeriod,
        };
    }

    public string DeviceName { get; }
    public IReadOnlyCollection<T> Samples { get; }
    public TimeLine.TimeLine TimeLine => _timeLine;
}
