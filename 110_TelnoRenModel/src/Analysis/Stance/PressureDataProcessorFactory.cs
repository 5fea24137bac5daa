/*
 * Hands out shared pressure data processors chosen by type, with Dense as the default. Each type
 * maps to one static instance, so every caller asking for the same type gets the same object.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

namespace TelnoRen.Model.Analysis.Stance;

public static class PressureDataProcessorFactory
{
    public enum ProcessorType
    {
        Auto,      // Dense until we perfect Classic
        Classic,
        Dense
    }

    private const ProcessorType DefaultProcessorType = ProcessorType.Dense;

    private static readonly DenseDataProcessor _denseProcessor = new();
    private static readonly ClassicDataProcessor _classicProcessor = new();

    public static IPressureDataProcessor Create()
    {
        return Create(DefaultProcessorType);
    }

    /// <summary>
    /// Auto resolves to Dense through a recursive call, and any undefined enum value also falls
    /// back to Dense.
    /// </summary>
    public static IPressureDataProcessor Create(ProcessorType processorType)
    {
        return processorType switch
        {
            ProcessorType.Auto => Create(ProcessorType.Dense),
            ProcessorType.Classic => _classicProcessor,
            ProcessorType.Dense => _denseProcessor,
            _ => _denseProcessor
        };
    }

    /// <summary>
    /// Yields Classic and then Dense. Auto has no instance of its own, so it adds no entry.
    /// </summary>
    public static IEnumerable<IPressureDataProcessor> GetAllProcessors()
    {
        yield return _classicProcessor;
        yield return _denseProcessor;
    }
}
