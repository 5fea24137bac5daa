using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    ///     Represents a search filter
    /// </summary>
    public interface ISearchFilter : IEquatable<ISearchFilter>
    {
        /// <summary>
        /// Returns true when the take passes the filter.
        /// </summary>
        bool FilterVM(IExplorerTakeVM vm);

        /// <summary>
        ///     if set the filter will be grouped with other filters having the same 'FilterGroupId'
        /// </summary>
        string FilterGroupId { get; }
    }
}
