/*
 * Starts every system component passed to the constructor in parallel, using one thread fewer than
 * the processor count but never fewer than one, and logs each component's time and the total
 * wall-clock time. A component that throws is logged and skipped so the rest still start, and the
 * call blocks until all have finished. Dispose does nothing, so the manager never releases the
 * components it holds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using ISystemComponent = MelraLin.MotionCatalyst.DomainModel.ISystemComponent;

namespace TelnoRen.Model.Components;

internal sealed class SystemComponentsManager : ISystemComponentsManager
{
    private readonly ISystemComponent[] _allComponents;

    public SystemComponentsManager(params ISystemComponent[] allComponents)
    {
        _allComponents = allComponents;
    }

    public void StartInitAllOfComponents()
    {
        var sw = Stopwatch.StartNew();
        Log.Collect.Info($"Starting parallel initialization of {_allComponents.Length} system components");
        // With 8 processors this allows 7 concurrent initializations; on a single-processor
        // machine Math.Max keeps the limit at 1 instead of 0.
        Parallel.ForEach(_allComponents, new ParallelOptions
        {
            MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1)
        }, systemComponent =>
        {
            var name = systemComponent.GetType().Name;
            var itemSw = Stopwatch.StartNew();
            try
            {
                systemComponent.StartInitialization();
                Log.Collect.Info($"Initialized {name} in {itemSw.ElapsedMilliseconds}ms");
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to initialize {name} after {itemSw.ElapsedMilliseconds}ms");
            }
        });
        Log.Collect.Info($"All system components initialized in {sw.ElapsedMilliseconds}ms (wall clock)");
    }

    public void Dispose()
    {
    }
}
