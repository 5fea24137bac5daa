/*
 * Creates a benchmark service from the stored application paths and the provider given per call.
 * Each Create returns a new service that holds its own runtime model and must be disposed.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Analysis;

public sealed class MocapPerformanceBenchmarkServiceFactory : IMocapPerformanceBenchmarkServiceFactory
{
    private readonly IApplicationPaths _applicationPaths;

    public MocapPerformanceBenchmarkServiceFactory(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths;
    }

    public IMocapPerformanceBenchmarkService Create(ExecutionProviderEnum executionProvider)
    {
        return new MocapPerformanceBenchmarkService(_applicationPaths, executionProvider);
    }
}
