/*
 * Keeps takes whose shaft type equals the given one, and a null shaft lets every take pass.
 */
namespace TelnoRen.ViewModel.General;

using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.ViewModel.Interfaces;

public sealed class SearchFilterShaftFitting(PelviRaShaftEnum? shaftFitting) : ISearchFilter
{
    private readonly PelviRaShaftEnum? _shaftFitting = shaftFitting;
    public bool Equals(ISearchFilter? other)
    {
        // Two such filters are equal when they hold the same shaft value, including when both are
        // null.
        return other is SearchFilterShaftFitting o && _shaftFitting == o._shaftFitting;
    }

    public bool FilterVM(IExplorerTakeVM vm)
    {
        return _shaftFitting == null || vm.PelviRaShaft == _shaftFitting;
    }

    public string FilterGroupId => "shift fitting filter";
}
