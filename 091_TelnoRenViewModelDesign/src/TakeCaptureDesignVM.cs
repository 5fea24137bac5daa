/*
 * Presents design-time capture progress for a failed capture. It holds four sample data sources,
 * one carrying a disk-space error and one with indeterminate progress, plus a playback design view
 * model, all at half progress. Every value is fixed in the constructor, the commands return null
 * and the methods do nothing. Dispose releases only the playback view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class TakeCaptureDesignVM : ITakeCaptureVM
    {
        public bool HasInfoMessages { get; } = true;
        
        public string InfoMessages { get; } = "Loading motion capture models...";

        public TakeCaptureDesignVM()
        {
            // The list is copied into an ObservableCollection and wrapped read-only, so
            // DataSources holds exactly these four entries.
            DataSources = new ReadOnlyObservableCollection<ITakeDataSourceCaptureVM>(new ObservableCollection<ITakeDataSourceCaptureVM>(new List<ITakeDataSourceCaptureVM>
            {
                new TakeDataSourceCaptureDesignVM
                {
                    // Two entries share the name Video: one shows normal progress, the other
                    // carries the error message with HasErrorMessage set.
                    Name = "Video",
                    SerializeProgress = 0.5,
                    State = "Capturing"
                },
                new TakeDataSourceCaptureDesignVM
                {
                    Name = "Video",
                    ErrorMessage = "Insufficient disk space",
                    HasErrorMessage = true,
                    SerializeProgress = 0.5,
                    State = "Capturing"
                },
                new TakeDataSourceCaptureDesignVM
                {
                    Name = "Force Plate",
                    IsIndeterminate = true,
                    State = "Capturing"
                },
                new TakeDataSourceCaptureDesignVM
                {
                    Name = "Launch Monitor",
                    SerializeProgress = 0.5,
                    State = "Capturing"
                }
            }));
            
            PlaybackVM = new PlaybackDesignVM();
            
            // The same 0.5 progress value used by three of the data sources; the Force Plate entry
            // uses indeterminate progress instead.
            SerializeProgress = 0.5;
            
            // Sets up the failed case: IsFailed is true, State is "Failed", saving is not complete
            // and no video image is shown.
            IsFailed = true;
            
            IsSavingComplete = false;
            
            ShowVideoImage = false;
            
            State = "Failed";
            
            CancelCaptureButtonIsEnabled = true;
            
            // A WPF pack URI for a resource compiled into the TelnoRen assembly.
            PolaroidImageSource = "pack://application:,,,/TelnoRen;component/assets/Logo.png";
        }
        
        public bool IsFailed { get; set; }

        public MelraLin.DomainModel.Core.RatingEnum Rating { get; set; }

        public bool IsSavingComplete { get; }
        
        public double SerializeProgress { get; }
        
        public ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> DataSources { get; }
        
        public bool ShowCaptureInfoTe { get; set; }
        
        /// <summary>
        /// Every command property in this class returns null, so nothing runs when a view invokes
        /// them.
        /// </summary>
        public ICommand CancelCommand => null;
        
        public void DeleteTake()
        {
        }
        
        public string PolaroidImageSource { get; }

        public ICommand OpenTakeCommand => null;
        
        public Task OpenTakeAsync()
        {
            return Task.CompletedTask;
        }
        
        public ICommand FinishInstantReplay => null;

        public ICommand DeleteTakeCommand => null;
        
        public string State { get; }
        
        public IPlaybackVM PlaybackVM { get; }
        
        public bool CanPlayback { get; set; } = false;
        
        public double GatherBufferProgress { get; set; }
        
        public bool ShowPlayback { get; set; } = false;
        
        public bool ShowVideoImage { get; }
        
        public bool CancelCaptureButtonIsEnabled { get; }

        /// <summary>
        /// Disposes the playback view model; the data source entries are not disposed here.
        /// </summary>
        public void Dispose()
        {
            PlaybackVM.Dispose();
        }
    }
}
