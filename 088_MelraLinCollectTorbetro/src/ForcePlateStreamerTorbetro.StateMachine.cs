/*
 * Configures the streamer's device lifecycle as a Stateless state machine. Uninitialized goes to
 * Initializing, whose entry action leads on to Stopped or FatalError. Stopped and FatalError can
 * both start measuring, and entering or leaving Measuring starts or stops the device stream.
 * StopMeasuring is ignored where nothing is measuring, and FatalError also allows
 * re-initialization. Any trigger not configured for the current state is logged and thrown as an
 * InvalidOperationException.
 */
using System;

namespace MelraLin.Collect.Torbetro
{
    using System.Diagnostics.CodeAnalysis;
    using Core.ForcePlate;
    using global::MotionCatalyst.Logging;
    using Stateless;

    public sealed partial class ForcePlateStreamerTorbetro
    {
        private void SetupStateMachine(
            StateMachine<ForcePlateDeviceState, ForcePlateDeviceStateTrigger> state)
        {
            // Routes every trigger a state does not accept through the handler below, so the
            // failure is logged before it is thrown.
            state.OnUnhandledTrigger(OnUnhandledTrigger);

            state.Configure(ForcePlateDeviceState.Uninitialized)
                .Permit(ForcePlateDeviceStateTrigger.Initialize,
                    ForcePlateDeviceState.Initializing);

            state.Configure(ForcePlateDeviceState.Initializing)
                .OnEntry(DoInitialize)
                .Permit(ForcePlateDeviceStateTrigger.Initialized, ForcePlateDeviceState.Stopped)
                .Permit(ForcePlateDeviceStateTrigger.FatalError, ForcePlateDeviceState.FatalError);

            state.Configure(ForcePlateDeviceState.Stopped)
                .Permit(ForcePlateDeviceStateTrigger.StartMeasuring,
                    ForcePlateDeviceState.Measuring)
                .Ignore(ForcePlateDeviceStateTrigger.StopMeasuring);

            // OnExit runs DoStop on any transition out of Measuring, including to FatalError, so
            // the SDK subscription is released however measurement ends.
            state.Configure(ForcePlateDeviceState.Measuring)
                .OnEntry(DoStart)
                .OnExit(DoStop)
                .Permit(ForcePlateDeviceStateTrigger.StopMeasuring, ForcePlateDeviceState.Stopped)
                .Permit(ForcePlateDeviceStateTrigger.FatalError, ForcePlateDeviceState.FatalError);

            state.Configure(ForcePlateDeviceState.FatalError)
                .OnEntry(() => Log.General.Error("Entered error state."))
                .Permit(ForcePlateDeviceStateTrigger.StartMeasuring,
                    ForcePlateDeviceState.Measuring)
                .Permit(ForcePlateDeviceStateTrigger.Initialize,
                    ForcePlateDeviceState.Initializing)
                .Ignore(ForcePlateDeviceStateTrigger.StopMeasuring);
        }

        [DoesNotReturn]
        private void OnUnhandledTrigger(ForcePlateDeviceState state,
            ForcePlateDeviceStateTrigger trigger)
        {
            var message = $"Trigger [{trigger}] not allowed in state [{state}].";
            Log.Collect.Error(message);
            throw new InvalidOperationException(message);
        }
    }
}
