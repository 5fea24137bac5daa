/*
 * Keeps takes whose rating equals the given rating; filters of other types never compare equal,
 * because the lifted comparison with null is false.
 */
using MelraLin.DomainModel.Core;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed class SearchFilterRating(RatingEnum rating) : ISearchFilter
    {
        public readonly RatingEnum Rating = rating;

        public bool Equals(ISearchFilter? other)
        {
            return Rating == (other as SearchFilterRating)?.Rating;
        }

        public bool FilterVM(IExplorerTakeVM vm)
        {
            return vm.Rating == Rating;
        }

        public string FilterGroupId => "rating filter";
    }
}
