/*
 * Turns audio levels into edge-triggered events. AudioValueChanged reports every level, while
 * AudioTriggered and AudioUnTriggered fire only when IsTriggered flips. ProcessSamples takes raw
 * 16-bit samples, compares them with the trigger fraction scaled by MaxSampleVolume, and dates the
 * trigger from the first loud sample. ProcessLevel takes a level already normalised to that
 * fraction and compares it directly.
 */
namespace MelraLin.Collect.CoreAudio;

public sealed class AudioVolumeTriggerFilter
{
    private int _maxSampleVolume = 1;

    public int MaxSampleVolume
    {
        get => _maxSampleVolume;
        set
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"{nameof(MaxSampleVolume)} must be greater than 0");
            }

            _maxSampleVolume = value;
        }
    }

    public long SamplePeriodTicks { get; set; }
    
    public event Action<double, TimeSpan>? AudioTriggered;
    public event Action? AudioUnTriggered;
    public event Action<double>? AudioValueChanged;

    public double AudioTriggerPercent { get; set; }

    public bool IsTriggered { get; private set; }
    
    /// <summary>
    /// Example: an AudioTriggerPercent of 0.5 with a MaxSampleVolume of 32768 gives 16384; the int
    /// cast truncates toward zero.
    /// </summary>
    private int AudioTriggerLevel => (int)(AudioTriggerPercent * MaxSampleVolume);

    public void ProcessLevel(double normalizedLevel)
    {
        AudioValueChanged?.Invoke(normalizedLevel);
        
        if(normalizedLevel >= AudioTriggerPercent)
        {
            if (!IsTriggered)
            {
                IsTriggered = true;
                AudioTriggered?.Invoke(normalizedLevel, TimeSpan.MinValue); // Note: missing event time because no timestamp was present, but signal is provided
            }
        }
        else
        {
            if (IsTriggered)
            {
                AudioUnTriggered?.Invoke();
                IsTriggered = false;
            }
        }
    }

    public void ProcessSamples(ReadOnlySpan<short> samples, TimeSpan lastSampleTime)
    {
        long max = 0;
        int triggerSample = -1;

        for (var i = 0; i < samples.Length; i++)
        {
            // Widening to int before Math.Abs keeps short.MinValue from overflowing, because its
            // magnitude of 32768 fits in an int.
            long abs = Math.Abs(Convert.ToInt32(samples[i]));
        
            if (abs > max)
            {
                max = abs;
            }
        
            // The scan stops at the first sample that reaches the level, so max, and the value
            // reported below, cover only the samples up to that one.
            if (abs >= AudioTriggerLevel)
            {
                triggerSample = i;
                break;
            }
        }

        AudioValueChanged?.Invoke((double)max / MaxSampleVolume);

        if (max >= AudioTriggerLevel)
        {
            // Example: 1000 samples that trigger at index 899 give 100, so the trigger is dated
            // 100 sample periods before lastSampleTime. An empty span with a zero trigger level
            // leaves triggerSample at -1 and also gives 0.
            var samplesSinceTrigger = samples.Length - 1 - triggerSample;
            var sampleTimeStamp = lastSampleTime - TimeSpan.FromTicks(samplesSinceTrigger * SamplePeriodTicks);
            
            if (!IsTriggered)
            {
                IsTriggered = true;
                AudioTriggered?.Invoke((double)max / MaxSampleVolume, sampleTimeStamp);
            }
        }
        else
        {
            if (IsTriggered)
            {
                AudioUnTriggered?.Invoke();
                IsTriggered = false;
            }
        }
    }
}
