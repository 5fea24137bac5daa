/*
 * Reports whether a diagnostics tool is installed and returns a ProcessStartInfo for running it.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Diagnostics {
    public interface IDiagnosticsToolSensorEdge {
        InstalledState IsSensorEdgeDiagnosticsInstalled();
        ProcessStartInfo RunSensorEdgeDiagnostics();
    }
}
