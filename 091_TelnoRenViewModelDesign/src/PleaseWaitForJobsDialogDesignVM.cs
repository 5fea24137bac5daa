/*
 * Design-time dialog that lists three sample jobs, the second with a long status message, in a
 * read-only observable collection. The summary members are either computed or fixed. HasJobs
 * checks whether the list is empty, the cancel button text follows HasJobs, and total progress
 * shows at one half with a fixed remaining-time text.
 */
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design ViewModel for the <see cref="IPleaseWaitForJobsDialogVM"/> interface.
    /// </summary>
    [UsedImplicitly]
    public sealed class PleaseWaitForJobsDialogDesignVM : IPleaseWaitForJobsDialogVM
    {
        /// <summary>
        /// Constructs a new instance of the PleaseWaitForJobsDialogDesignVM class.
        /// </summary>
        public PleaseWaitForJobsDialogDesignVM()
        {
            // The read-only wrapper reflects changes to the inner collection, but no reference to
            // that inner collection is kept, so the three jobs stay fixed after construction. With
            // three jobs, HasJobs is true and the button text is "Cancel All".
            ActiveJobs = new ReadOnlyObservableCollection<IPleaseWaitJobVM>(new ObservableCollection<IPleaseWaitJobVM>
            {
                new PleaseWaitJobDesignVM("Task 1"),
                new PleaseWaitJobDesignVM("Task 2") {StatusMessage = "This is a longer message to test line wrapping and so on. So here we go, could not think of anything better to write than this."},
                new PleaseWaitJobDesignVM("Task 3")
            });

            // These four properties are get-only, so the constructor is the only place they can be
            // assigned.
            ShowTotalProgress = true;
            IsTotalProgressIndeterminate = false;
            // One half of the total; IsTotalProgressIndeterminate is false, so a bound progress
            // bar shows this value and not an indeterminate animation.
            TotalProgress = 0.5;
            // A fixed display string, not computed from the jobs or from TotalProgress.
            TotalTimeRemaining = "5 minutes and 7 seconds";
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IPleaseWaitJobVM> ActiveJobs { get; }

        /// <inheritdoc />
        public bool CanCancelAll => true;

        /// <inheritdoc />
        public string CancelAllButtonText => HasJobs ? "Cancel All" : "Close";

        /// <inheritdoc />
        public ICommand? CancelAllCommand => null;

        /// <inheritdoc />
        public bool HasJobs => ActiveJobs.Count > 0;

        /// <inheritdoc />
        public bool IsTotalProgressIndeterminate { get; }

        /// <inheritdoc />
        public bool IsVisible => true;

        /// <inheritdoc />
        public bool ShowTotalProgress { get; }

        /// <inheritdoc />
        public double TotalProgress { get; }

        /// <inheritdoc />
        public string TotalTimeRemaining { get; }

        /// <inheritdoc />
        public void Dispose()
        {

        }
    }
}
