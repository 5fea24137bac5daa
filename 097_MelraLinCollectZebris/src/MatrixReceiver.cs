/*
 * Drives one matrix input of a device through the COM API and turns its buffered quants into
 * timestamped pressure samples. Calls are expected in the order Connect, Start, repeated
 * GetSamples, Stop, then Disconnect or Dispose; Start and Stop throw unless Connect has left
 * Device set. Connect stores Device, Input and Sender as shared state. Start creates the clock and
 * the reusable byte buffer that GetSamples reads, and Stop disposes the clock.
 */
using System;
using Easy2AcquireCom;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

using UnitsNet.Units;

namespace MelraLin.Collect.Zebris;
internal sealed partial class MatrixReceiver :
    IDisposable
{
    #region Fields

    private readonly IPrecisionClockFactory _clockFactory;
    private object _bufferObject;
    private IPrecisionClock _clock;
    private bool _isDisposed;

    #endregion Fields

    #region Constructors

    public MatrixReceiver(
        IPrecisionClockFactory clockFactory)
    {
        _clockFactory = clockFactory;
    }

    #endregion Constructors

    #region Destructor

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Idempotent: the flag is set in finally, so later calls return at once; only the clock is
    /// released, and only when called with true.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                _clock?.Dispose();
                _clock = null;
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion Destructor

    #region Methods

    public bool Connect(Device device, double desiredFrequency)
    {
        try
        {
            // Unbind runs before the new device replaces the old one, and Bind runs only after the
            // sender's frequency is set.
            Unbind();

            Device = device;
            Device.SetComponentFilterTags(_componentTag);

            // Component 0 is taken after the filter tag set above, so the index refers to the
            // first component that matches that tag.
            Input = (MatrixInput)device.GetComponent(0);
            Input.Enable();

            Sender = Input.GetSender();
            Sender.SetDesiredFrequency(desiredFrequency);
            Bind(Sender);

            Log.Collect.Info("Connected to Zebris device.");
            return true;
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Could not connect to device");
            // On any failure the three properties are cleared, so Start and Stop then throw until
            // a later Connect succeeds.
            Disconnect();
            Device = null;
            Sender = null;
            Input = null;
            return false;
        }
    }

    public void Disconnect()
    {
        Unbind();
    }

    public void Start()
    {
        if (Device == null)
        {
            throw new InvalidOperationException("Call Connect() successfully first.");
        }

        Log.Collect.Debug(nameof(Start));

        // Optimally, all pressures for a given sample should have the same timestamp,
        //  because they came from the same zebris sensor. However, because we're
        //  receiving them as a batch, they each need their own timestamps. They cannot
        //  have all have the same timestamp because the timestamp is to distinguish
        //  them uniquely.

        _clock?.Dispose();
        // A new clock is created for each Start, so the timestamps in GetSamples are read from
        // this measurement's clock.
        _clock = _clockFactory.CreateClock(true);

        // The buffer is created once here and refilled by every GetQuants call in GetSamples.
        Input.CreateCompatibleBuffer(ref _bufferObject);

        Device.Activate();

        // Runs after Activate and before Start, comparing the desired rate with the rate the
        // sender reports.
        VerifyConfiguration();

        Device.Start();
    }

    public void Stop()
    {
        if (Device == null)
        {
            throw new InvalidOperationException("Call Connect() successfully first.");
        }

        Log.Collect.Debug(nameof(Stop));

        _clock?.Dispose();
        _clock = null;

        Device.Stop();
        Device.Deactivate();
    }

    public RawPressureSample[] GetSamples()
    {
        // This will fire all of the OnTranfer callbacks, and then
        //  the call below gets the buffer.
        try
        {
            // Transfer returns a bit set; without the new-quant bit there is nothing to read, and
            // an empty array is returned.
            if (
                (Device.Transfer() & ((int)Device.TransferResultEnum.TransferResultNewQuant)) !=
                ((int)Device.TransferResultEnum.TransferResultNewQuant))
            {
                return [];
            }

            var receivedSampleCount = Sender.GetQuantCount();
            if (receivedSampleCount <= 0)
            {
                return [];
            }

            var sampleGroupTimeStamp = _clock.GetTimeSpan();
            var frequency = Sender.GetFrequency();
            // At 100 Hz this gives a 10 ms interval.
            var sampleInterval = TimeSpan.FromSeconds(1 / frequency);

            var samples = new RawPressureSample[receivedSampleCount];
            for (var i = 0; i < receivedSampleCount; i++)
            {
                Input.GetQuants(i, ref _bufferObject);

                // The last quant gets the group time and each earlier one steps back by one
                // interval; with 3 quants at 100 Hz and time T, they get T-20 ms, T-10 ms and T.
                var reverseIndex = (receivedSampleCount - 1) - i;
                var sampleTimeStamp = sampleGroupTimeStamp -
                    TimeSpan.FromTicks(reverseIndex * sampleInterval.Ticks);

                var buffer = Buffer;
                var rows = buffer.GetLength(0);
                var columns = buffer.GetLength(1);

                var sample = RawPressureSamplePool.Get(
                    rows, columns, PressureUnit.Pascal, 1, sampleTimeStamp);

                var values = sample.Data;
                // The values are copied out because the next GetQuants call overwrites the same
                // shared buffer.
                for (var r = 0; r < rows; r++)
                {
                    for (var c = 0; c < columns; c++)
                    {
                        values[r, c] = buffer[r, c];
                    }
                }

                samples[i] = sample;
            }
            return samples;
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Unexpected error");
            // Any exception is logged and yields null rather than an empty array.
            return null;
        }
    }

    private static int[,] ToIntArray(byte[,] buffer)
    {
        var rows = buffer.GetLength(0);
        var columns = buffer.GetLength(1);
        var values = new int[rows, columns];
        for (var r = 0; r < rows; r++)
        {
            for (var c = 0; c < columns; c++)
            {
                values[r, c] = buffer[r, c];
            }
        }
        return values;
    }

    private void VerifyConfiguration()
    {
        // Convert.ToInt16 rounds to the nearest whole number, so 99.6 and 100 count as equal.
        var actual = Convert.ToInt16(Sender.GetDesiredFrequency());
        var expected = Convert.ToInt16(Sender.GetFrequency());

        if (actual != expected)
        {
            Log.Collect.Warn($"Requested {actual} Hz sampling rate, got {expected} Hz.");
            return;
        }

        Log.Collect.Info($"Sampling rate is {expected} Hz.");
    }

    private void Sender_OnTransfer()
    {
    }

    private void Sender_OnStop()
    {
        Log.Collect.Info(nameof(Sender_OnStop));
    }

    private void Sender_OnStart()
    {
        Log.Collect.Info(nameof(Sender_OnStart));
    }

    private void Sender_OnDisconnect()
    {
        Log.Collect.Info(nameof(Sender_OnDisconnect));
    }

    private void Sender_OnDeactivate()
    {
        Log.Collect.Info(nameof(Sender_OnDeactivate));
    }

    private void Sender_OnActivate()
    {
        Log.Collect.Info(nameof(Sender_OnActivate));
    }

    #endregion Methods

    #region Properties

    private byte[,] Buffer => (byte[,])_bufferObject;

    internal MatrixInput Input { get; set; }

    internal Device Device { get; set; }

    internal Sender Sender { get; set; }

    #endregion Properties

    // Sets the tag in the management program. Components in the data
    //  streaming state with the setting can be called with Device.GetComponent.
    private const string _componentTag = "type.input.matrix";
}
