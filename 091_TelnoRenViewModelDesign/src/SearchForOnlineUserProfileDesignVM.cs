/*
 * Fills a search dialog at design time with ten sample user profiles, First0/Last0 through
 * First9/Last9, all sharing one thumbnail.
 */
using System.Collections.ObjectModel;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class SearchForOnlineUserProfileDesignVM : ViewModelDialogBase, ISearchForOnlineUserProfileVM
{
    public SearchForOnlineUserProfileDesignVM()
    {
        SearchResults = new ObservableCollection<IObvaNexUserProfileVM>();
        for (var i = 0; i < 10; i++)
            SearchResults.Add(new ObvaNexUserProfileDesignVM
            {
                FirstName = "First" + i, LastName = "Last" + i,
                ThumbnailUrl = "http://3.vgc.no/drfront/images/2013/10/02/c=204,70,405,506;w=238;h=297;111341.jpg"
            });
        // The property is get-only, so the dialog stays in its searching state for the object's
        // whole lifetime.
        IsSearching = true;
    }

    public ObservableCollection<IObvaNexUserProfileVM> SearchResults { get; }

    public string SearchString { get; set; }

    public IObvaNexUserProfileVM Selected { get; set; }

    public bool IsSearching { get; }

    /// <summary>
    /// Nothing is held that needs releasing, so the method does nothing.
    /// </summary>
    public void Dispose()
    {
    }
}
