// Implementation part of the [Reactive] partial properties of BookmarksVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

partial class BookmarksVM
{
    /// <summary>
    /// Each marker property gets its own compiler-synthesized backing store through the field
    /// keyword.
    /// </summary>
    public partial IBookmarkMarkerVM MarkerA1 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Setters in this set are private, so only BookmarksVM itself can swap a marker.
    /// </summary>
    public partial IBookmarkMarkerVM MarkerA2 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA3 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// RaiseAndSetIfChanged compares with the type's default equality, which is the reference
    /// unless the marker type overrides Equals. Assigning the same instance raises nothing.
    /// </summary>
    public partial IBookmarkMarkerVM MarkerA4 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA5 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA6 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The B row repeats the A pattern for six more markers, so there are twelve markers in all.
    /// </summary>
    public partial IBookmarkMarkerVM MarkerB1 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB2 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB3 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB4 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB5 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Null may be assigned to any marker; it counts as a change only if the current value was not
    /// already null.
    /// </summary>
    public partial IBookmarkMarkerVM MarkerB6 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
