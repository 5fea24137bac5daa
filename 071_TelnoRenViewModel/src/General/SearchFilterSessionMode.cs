/*
 * Keeps takes whose session mode equals the given mode, which may be null. As a record it also
 * gets generated equality against its own type, while this explicit Equals handles comparison
 * against any ISearchFilter.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed record SearchFilterSessionMode : ISearchFilter
    {
        public readonly SessionModeEnum? SessionMode;

        public SearchFilterSessionMode(SessionModeEnum? sessionMode)
        {
            SessionMode = sessionMode;
        }

        public bool Equals(ISearchFilter? other)
        {
            return other is SearchFilterSessionMode o && o.SessionMode == SessionMode;
        }

        public bool FilterVM(IExplorerTakeVM vm)
        {
            return vm.SessionMode == SessionMode;
        }

        public string FilterGroupId => "session mode filter";
    }
}
