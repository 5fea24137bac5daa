using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Workflow;

/// <summary>
/// When a sensor utility run reports the calibration it generated, the result is passed as a message
/// (DiagnosticsToolRunSensorUtilityMessage) and we store it.
/// Once the application has started, the stored calibration folder is sent to be loaded. This way the calibration
/// generated from a tool run is restored for the user
/// </summary>
public sealed class RuleRunSensorEdgeDiagnosticsAndLoadResultingCalibrationFile : IDisposable
{
    private readonly IApplicationModel _applicationModel;
    private IDisposable _unsubscriber;
    readonly IKeyValueStore _store;
    /// <summary>
    /// The store key is public and fixed, so the last stored calibration message survives restarts
    /// and is read back on the next start.
    /// </summary>
    public const string CacheKey = "RuleRunSensorEdgeDiagnosticsAndLoadResultingCalibrationFile:CalibrationFile";
    readonly DisposableGroup _cds = new();

    public RuleRunSensorEdgeDiagnosticsAndLoadResultingCalibrationFile(
        IApplicationModel applicationModel,
        IKeyValueStore store)
    {
        _applicationModel = applicationModel;
        _store = store;
    }
    public void Dispose()
    {
        _cds.Dispose();
        Unsubscribe();
        Unregister();
    }

    /// <summary>
    /// Only the Started state acts; earlier states are ignored and the subscription stays alive
    /// until Started arrives.
    /// </summary>
    private void AppStateChange(ApplicationState value)
    {
        if (value == ApplicationState.Started)
            Task.Run(async () =>
            {
                DiagnosticsToolRunSensorUtilityMessage message = await _store
                    .GetObjectOrDefault<DiagnosticsToolRunSensorUtilityMessage>(CacheKey);

                // Nothing is sent when no message was ever stored or it has no output folder, but
                // the subscription is still dropped below.
                if (message?.CalibrationOutputDir != null)
                {
                    Messenger.Default.Send(new LoadPressurePadCalibrationFileMessage(){
                        Folder = message.CalibrationOutputDir
                    });
                }

                // Restoring happens once per run; later Started notifications are not seen after
                // this.
                Unsubscribe();
            }).ForgetAsync();
    }


    /// <summary>
    /// Both subscriptions are made here rather than in the constructor, so nothing is received
    /// until Register is called.
    /// </summary>
    public void Register()
    {
        _unsubscriber = _applicationModel.AppState.Subscribe(AppStateChange);
        Messenger.Default.Register<DiagnosticsToolRunSensorUtilityMessage>(this, OnCalibrationDiagnosticsMessage);
    }

    private void Unsubscribe()
    {
        // Guards against a second dispose, since both the Started handler and Dispose may reach
        // this.
        if (_unsubscriber == null) return;

        _unsubscriber.Dispose();
        _unsubscriber = null;
    }

    private void Unregister()
    {
        Messenger.Default.Unregister<DiagnosticsToolRunSensorUtilityMessage>(this, OnCalibrationDiagnosticsMessage);
    }

    private void OnCalibrationDiagnosticsMessage(DiagnosticsToolRunSensorUtilityMessage message)
    {
        // Each new message overwrites the previous one under the same key, so only the latest
        // calibration is restored.
        _store.InsertObject(CacheKey, message);
    }
}
