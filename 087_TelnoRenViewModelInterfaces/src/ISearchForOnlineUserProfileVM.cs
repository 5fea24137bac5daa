using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Represents search for online user profile VM
    /// </summary>
    public interface ISearchForOnlineUserProfileVM 
        : IDisposable
    {
        /// <summary>
        /// Search results
        /// </summary>
        ObservableCollection<IObvaNexUserProfileVM> SearchResults { get; }

        /// <summary>
        /// Search criteria
        /// </summary>
        string SearchString { get; set; }

        /// <summary>
        /// Selected user
        /// </summary>
        IObvaNexUserProfileVM Selected { get; set; }

        /// <summary>
        /// Indicates that search is in progress
        /// </summary>
        bool IsSearching { get; }
    }
}
