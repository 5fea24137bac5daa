using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface IActivityInfoVM
{
    /// <summary>
    /// The activity's configured DataBoxes, displayed under the
    /// selected sub-view's layout.
    /// </summary>
    ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }

    /// <summary>
    /// Title shown at the top of this layout.
    /// </summary>
    string ActivityTitle { get; }

    /// <summary>
    /// Currently active sub-view.
    /// </summary>
    IAssessmentDataBoxSubViewVM SelectedSubView { get; set; }

    /// <summary>Switches to another sub-view.</summary>
    ICommand SwitchSubViewCommand { get; }

    /// <summary>
    /// Rotation (in degrees) applied to the activity's layout.
    /// </summary>
    double Rotation { get; }
}
