/*
 * Turns a status action type into a call to one of seven callbacks given at construction, passing
 * the origin station id only to the configure and auto-detect callbacks. Two action types share
 * the detect-or-check-connection callback. GetHandlerMap lists the same pairing by field name, so
 * it must be kept in step with the switch in Execute.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.ViewModel.Settings.Hardware;

/// <summary>
/// Maps <see cref="StatusActionType"/> values to callbacks on <see cref="HardwareStationSettingsVM"/>.
/// Extracted as its own class so the closed switch can be unit-tested without constructing the whole VM.
/// </summary>
internal sealed class StationStatusActionDispatcher
{
    /// <summary>
    /// Each field holds one injected callback and is never null after construction.
    /// </summary>
    private readonly Action _calibrate;
    private readonly Action<Guid> _configure;
    private readonly Action _expandPositions;
    private readonly Action _expandCard;
    private readonly Action<Guid> _switchToAutoDetect;
    private readonly Action _openSettings;
    private readonly Action _detectOrCheckConnection;

    public StationStatusActionDispatcher(
        Action calibrate,
        Action<Guid> configure,
        Action expandPositions,
        Action expandCard,
        Action<Guid> switchToAutoDetect,
        Action openSettings,
        Action detectOrCheckConnection)
    {
        // Every callback is checked before any field is assigned, so a null argument throws and no
        // dispatcher is created.
        ArgumentNullException.ThrowIfNull(calibrate);
        ArgumentNullException.ThrowIfNull(configure);
        ArgumentNullException.ThrowIfNull(expandPositions);
        ArgumentNullException.ThrowIfNull(expandCard);
        ArgumentNullException.ThrowIfNull(switchToAutoDetect);
        ArgumentNullException.ThrowIfNull(openSettings);
        ArgumentNullException.ThrowIfNull(detectOrCheckConnection);

        _calibrate = calibrate;
        _configure = configure;
        _expandPositions = expandPositions;
        _expandCard = expandCard;
        _switchToAutoDetect = switchToAutoDetect;
        _openSettings = openSettings;
        _detectOrCheckConnection = detectOrCheckConnection;
    }

    /// <summary>
    /// Each case calls exactly one callback and returns, so one action never runs two handlers.
    /// </summary>
    public void Execute(StatusActionType action, Guid originStationId)
    {
        switch (action)
        {
            case StatusActionType.Calibrate:
                _calibrate();
                return;
            // Only Configure and SwitchToAutoDetect use originStationId; the other cases ignore
            // it, so an empty Guid is harmless there.
            case StatusActionType.Configure:
                _configure(originStationId);
                return;
            case StatusActionType.ExpandPositions:
                _expandPositions();
                return;
            case StatusActionType.ExpandCard:
                _expandCard();
                return;
            case StatusActionType.SwitchToAutoDetect:
                _switchToAutoDetect(originStationId);
                return;
            case StatusActionType.OpenSettings:
                _openSettings();
                return;
            // Detect and RedoConnectionCheck share one handler, so the two actions behave the same
            // here.
            case StatusActionType.Detect:
            case StatusActionType.RedoConnectionCheck:
                _detectOrCheckConnection();
                return;
            // Any other value, including a new enum member or a cast integer, throws
            // NotSupportedException rather than being ignored silently.
            default:
                throw new NotSupportedException(
                    $"StatusActionType {action} has no handler in StationStatusActionDispatcher. " +
                    "Add a case or update the model to not emit this action type.");
        }
    }

    /// <summary>
    /// Returns the action → handler name mapping, so full coverage can be
    /// checked without invoking each callback.
    /// </summary>
    public IReadOnlyDictionary<StatusActionType, string> GetHandlerMap()
    {
        // The values come from nameof on the fields, so Calibrate maps to the string "_calibrate".
        // A new dictionary is built on each call. Detect and RedoConnectionCheck both map to
        // "_detectOrCheckConnection", matching the shared case in Execute.
        return new Dictionary<StatusActionType, string>
        {
            [StatusActionType.Calibrate]           = nameof(_calibrate),
            [StatusActionType.Configure]           = nameof(_configure),
            [StatusActionType.ExpandPositions]     = nameof(_expandPositions),
            [StatusActionType.ExpandCard]          = nameof(_expandCard),
            [StatusActionType.SwitchToAutoDetect]  = nameof(_switchToAutoDetect),
            [StatusActionType.OpenSettings]        = nameof(_openSettings),
            [StatusActionType.Detect]              = nameof(_detectOrCheckConnection),
            [StatusActionType.RedoConnectionCheck] = nameof(_detectOrCheckConnection),
        };
    }
}
