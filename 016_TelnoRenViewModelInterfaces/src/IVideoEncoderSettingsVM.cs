/*
 * Backs the video encoder settings page: a profile list with a settable selection, the performance
 * test, a command and an event for opening the benchmark dialog, and driver, session-limit and
 * recording adapter information.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoEncoderSettingsVM : IDisposable
    {
        ReadOnlyObservableCollection<IVideoEncoderProfileVM> Profiles { get; }
        
        IVideoEncoderProfileVM SelectedProfile { get; set; }
        
        IVideoEncoderPerformanceTestVM PerformanceTest { get; }

        ICommand OpenEncoderBenchmarkCommand { get; }
        
        /// <summary>
        /// Raised with the benchmark dialog view model so that a subscriber can show the dialog.
        /// </summary>
        event EventHandler<IVideoEncoderBenchmarkDialogVM> OpenEncoderBenchmarkDialog;

        INvidiaSessionPatchVM NvidiaSessionPatchVM { get; }

        bool ShowEncoderSessionLimitWarning { get; }

        bool ShowNvidiaDriverWarning { get; }

        string RecordingAdapterDescription { get; }
    }
}
