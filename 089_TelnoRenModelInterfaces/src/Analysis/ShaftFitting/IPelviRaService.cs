/*
 * Fetches a suggested PelviRa shaft asynchronously as an Optional that may be empty.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

namespace TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

public interface IPelviRaService
{
    Task<Optional<PelviRaSuggestedShaft>> GetSuggestedShaft();
}
