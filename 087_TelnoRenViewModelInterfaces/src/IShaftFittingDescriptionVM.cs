/*
 * Adds a shaft enum value and its description object to the shared description view model
 * contract.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Shaft VM
    /// </summary>
    public interface IShaftFittingDescriptionVM : 
        IDescriptionVM
    {
        PelviRaShaftEnum Shaft { get; }

        PelviRaShaftDescription PelviRaDescription { get; }
    }
}
