/*
 * A search filter that keeps only takes whose selected club ID equals the given ID.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed class SearchFilterInclusiveClub(int includeClubID) : ISearchFilter
    {
        public readonly int IncludeClubID = includeClubID;

        public bool Equals(ISearchFilter? other)
        {
            // When other is not this type, the right side is null and the lifted comparison yields
            // false.
            return IncludeClubID == (other as SearchFilterInclusiveClub)?.IncludeClubID;
        }
        
        public bool FilterVM(IExplorerTakeVM vm)
        {
            return vm.SelectedClubID == IncludeClubID;
        }

        public string FilterGroupId => "club filters group";
    }
}
