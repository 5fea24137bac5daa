/*
 * Declares the state a shaft fitting list filter binds to: an active flag and search text beside a
 * read-only filtered collection, with the selection offered as object, index and observable
 * stream.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Library.Filters;

public interface IShaftFittingFilterVM
{
    bool Active {get; set;}
    ReadOnlyObservableCollection<IShaftFittingDescriptionVM> FilteredShaftFitting { get;}
    public IShaftFittingDescriptionVM SelectedShaftFitting { get; set;}

    public IObservable<IShaftFittingDescriptionVM> SelectedShaftFittingStream { get; }
    public int SelectedShaftFittingIndex { get; set; }
    public string SearchText { get; set; }
}
