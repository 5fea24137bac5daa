/*
 * Collects workflow rules, with the built-in calibration-reload rule added first. Each rule's
 * Register call is deferred until Init, and the container owns disposal of any rule that is
 * IDisposable. Init runs the queued registrations once, in the order they were added, logging and
 * skipping any that throw.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Workflow;

public sealed class WorkflowContainer : IDisposable
{
    bool _initialized;
    readonly DisposableGroup _cds = new();
    readonly List<Action> _initActions = new();

    public WorkflowContainer(IWorkflowRule[] rules, IApplicationModel applicationModel, IKeyValueStore store)
    {
        RegisterInitDispose(
            new RuleRunSensorEdgeDiagnosticsAndLoadResultingCalibrationFile(applicationModel, store),
            z => z.Register());

        foreach (var rule in rules)
        {
            RegisterInitDispose(rule, r => r.Register());
        }

    }

    public void Init()
    {
        // Later calls return early, so a registration that threw is not retried.
        if (_initialized) return;

        foreach (var action in _initActions)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to initialize action. Trying to continue.");
            }
        }
        
        _initialized = true;
    }


    public void Dispose()
    {
        _cds.Dispose();
    }
    
    void RegisterInitDispose<T>(T obj, Action<T> initAction)
    {
        // The closure captures the typed object, so Init can run its registration through a plain
        // Action list.
        _initActions.Add(() => initAction(obj));

        // Only disposable objects go into the group that Dispose releases.
        if (obj is IDisposable d)
        {
            _cds.Add(d);
        }
    }
}
