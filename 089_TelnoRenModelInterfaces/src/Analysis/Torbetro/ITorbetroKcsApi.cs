/*
 * Contract for creating an analysis model factory and checking availability and license presence.
 */
using KineticCore.Models;

namespace TelnoRen.Model.Interfaces.Analysis.Torbetro
{
    public interface ITorbetroKcsApi
    {
        IAnalysisModelFactory CreateAnalysisModelFactory();
        bool IsKcsAvailable(bool force = false);
        bool IsValidLicensePresent();
    }
}
