using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Explorer tab of ObvaNexDialog
    /// </summary>
    public interface IObvaNexExplorerVM : IDisposable
    {
        /// <summary>
        /// The user's recordings
        /// </summary>
        ReadOnlyObservableCollection<IObvaNexRecordingVM> Recordings { get; }

        /// <summary>
        /// The user's lessons
        /// </summary>
        ReadOnlyObservableCollection<IObvaNexRecordingVM> Lessons { get; }

        /// <summary>
        /// The user's tour swings
        /// </summary>
        ReadOnlyObservableCollection<IObvaNexRecordingVM> TourSwings { get; }

        /// <summary>
        /// Indicates if explorer is updating
        /// </summary>
        bool IsUpdating { get; }

        /// <summary>
        /// Update recordings command
        /// </summary>
        ICommand UpdateCommand { get; }

        /// <summary>
        /// Check if a recording is selected
        /// </summary>
        bool IsRecordingSelected { get; set; }

        /// <summary>
        /// Check if Swings category is selected
        /// </summary>
        bool SwingsCategorySelected { get; set; }

        /// <summary>
        /// Check if Lessons category is selected
        /// </summary>
        bool LessonsCategorySelected { get; set; }

        /// <summary>
        /// Check if TourSwings category is selected
        /// </summary>
        bool TourSwingsCategorySelected { get; set; }

        /// <summary>
        /// Indicates if tour swings category is visible
        /// </summary>
        bool IsTourSwingsCategoryVisible { get; }

        /// <summary>
        /// Selected recordings
        /// </summary>
        ObservableCollection<IObvaNexRecordingVM> SelectedRecordings { get; }

        /// <summary>
        /// Selected tour swings
        /// </summary>
        ObservableCollection<IObvaNexRecordingVM> SelectedTourSwings { get; }

        /// <summary>
        /// Selected lessons
        /// </summary>
        ObservableCollection<IObvaNexRecordingVM> SelectedLessons { get; }

        /// <summary>
        /// Delete selected recordings command
        /// </summary>
        ICommand DeleteSelectedRecordingsCommand { get; }

        /// <summary>
        /// Download selected recordings command
        /// </summary>
        ICommand DownloadSelectedRecordingsCommand { get; }

        /// <summary>
        /// Indicates if any recordings available
        /// </summary>
        bool IsAnyRecordings { get; set; }

        /// <summary>
        /// Updates explorer's content
        /// </summary>
        void Update();

        /// <summary>
        /// Occurs when it is needed to show Import Video Dialog
        /// </summary>
        event Action<IImportVideoVM> ShowImportVideoDialog;

        /// <summary>
        /// Occurs when it is needed to show Delete Confirmation Dialog
        /// </summary>
        event Func<int, bool> ShowDeleteConfirmationDialog;

        /// <summary>
        /// Indicates if any lessons available
        /// </summary>
        bool IsAnyLessons { get; set; }

        /// <summary>
        /// Is there any tour swings?
        /// </summary>
        bool IsAnyTourSwings { get; }

        /// <summary>
        /// Whether deleting recordings is currently allowed. It is settable, so it is not computed
        /// from the selection.
        /// </summary>
        bool CanDeleteRecording { get; set; }
    }
}
