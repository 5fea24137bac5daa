/*
 * Presents a data-driven sample source as a force-plate streamer: the base streamer, given the
 * data source and the clock and timer factories, supplies raw force samples, and this class tags
 * each batch it reads with the plate's identifier and a data version derived from the device type.
 * The identifier, address, version and zero-level method are set during construction and never
 * change afterwards.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.TimeLine;
using TelnoRen.Utilities.Time;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Collect.Core.ForcePlate;

/// <summary>
///     A streamer.
/// </summary>
public sealed class ForcePlateStreamerDataDriven : StreamerDataDriven<RawForceSample>, IForcePlateStreamer
{
    private readonly ZeroLevelMethod _zeroLevelMethod;
    private readonly ForcePlateDataVersion _dataVersion;

    private bool _isDisposed;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ForcePlateStreamerDataDriven" /> class.
    /// </summary>
    public ForcePlateStreamerDataDriven(
     ForcePlateIdentifier forcePlateIdentifier,
     DataSource<RawForceSample> data,
     IPrecisionClockFactory clockFactory,
     IPrecisionTimerFactory timerFactory,
     ZeroLevelMethod zeroLevelMethod = ZeroLevelMethod.Skip)
        : base(data, clockFactory, timerFactory)
    {
        _zeroLevelMethod = zeroLevelMethod;
        // The version is looked up once from the plate's device type and reused for every list
        // that Read builds.
        _dataVersion = ForcePlateDeviceTypeExtensions.GetVersionFromType(forcePlateIdentifier.Type);

        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(clockFactory);

        Identifier = forcePlateIdentifier;
        // The address is built from the same identifier value and type, so it always agrees with
        // Identifier.
        Address = new ForcePlateAddress(forcePlateIdentifier.Identifier, forcePlateIdentifier.Type);
    }

    /// <inheritdoc cref="IForcePlateStreamer.Address" />
    public ForcePlateAddress Address { get; }

    /// <inheritdoc cref="IForcePlateStreamer.Identifier" />
    public ForcePlateIdentifier Identifier { get; }

    /// <inheritdoc cref="IForcePlateStreamer.Ready" />
    public bool Ready => true;

    /// <inheritdoc cref="IForcePlateStreamer.ZeroLevelMethod" />
    public ZeroLevelMethod ZeroLevelMethod => _zeroLevelMethod;

    /// <inheritdoc />
    public override void Dispose()
    {
        // Repeated calls return here, so base.Dispose runs at most once per instance.
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public RawForceSampleList Read(TimeSpan timeout)
    {
        // Wraps the samples from the base Read in a list that carries this plate's data version
        // and identifier.
        return new RawForceSampleList(_dataVersion, Identifier, Read());
    }

    public void Initialize()
    {
    }
}
