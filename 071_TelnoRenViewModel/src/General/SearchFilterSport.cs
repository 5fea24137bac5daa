using MelraLin.DomainModel.Core;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    // Lifted from 021 General/SearchFilter.cs (left out: its other filters are older copies of 071's SearchFilter*.cs);
    // SearchFilterSport is declared only there and 071's SportFilterVM uses it.
    public sealed class SearchFilterSport(SportEnum sport) : ISearchFilter
    {
        public readonly SportEnum Sport = sport;

        public bool Equals(ISearchFilter? other) => other is SearchFilterSport otherTyped && otherTyped.Sport == Sport;

        public bool FilterVM(IExplorerTakeVM vm) => vm.Sport == Sport;

        public string FilterGroupId => "sport filter";
    }
}
