/*
 * Creates streamers only for identifiers whose text contains the substrings USB, VID_1283 and
 * PID_0140, and passes its clock factory and application model to each one.
 */
using System;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Zebris;

public sealed class PressurePadStreamerFactoryZebris :
    IPressurePadStreamerFactory
{
    #region Fields

    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IApplicationModel _applicationModel;

    #endregion Fields

    #region Constructors

    public PressurePadStreamerFactoryZebris(
        IPrecisionClockFactory clockFactory,
        IApplicationModel applicationModel)
    {
        _clockFactory = clockFactory
            ?? throw new ArgumentNullException(nameof(clockFactory));

        // May be null; the streamer then falls back to a window handle of 0.
        _applicationModel = applicationModel;
    }

    #endregion Constructors

    #region Methods

    public IPressurePadStreamer TryCreateStreamer(
        PressurePadIdentifier identifier)
    {
        // The checks are case-sensitive and all three must pass; a miss returns null, which
        // callers must handle.
        if (!identifier.Identifier.Contains("USB")) return null;
        if (!identifier.Identifier.Contains("VID_1283")) return null;
        if (!identifier.Identifier.Contains("PID_0140")) return null;

        Log.Collect.Debug("Creating Zebris instance.");
        return new PressurePadStreamerZebris(identifier, _applicationModel, _clockFactory);
    }

    #endregion Methods
}
