/*
 * A search filter that keeps explorer takes whose activity equals the given activity, which may be
 * null; two such filters are equal when their activities match.
 */
using MelraLin.DomainModel.Core;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed record SearchFilterActivity : ISearchFilter
    {
        public readonly ActivityEnum? Activity;

        public SearchFilterActivity(ActivityEnum? activity)
        {
            Activity = activity;
        }

        public bool Equals(ISearchFilter? other)
        {
            // A filter of any other type compares unequal.
            return other is SearchFilterActivity o && o.Activity == Activity;
        }

        public bool FilterVM(IExplorerTakeVM vm)
        {
            return vm.Activity == Activity;
        }

        public string FilterGroupId => "activity filter";
    }
}
