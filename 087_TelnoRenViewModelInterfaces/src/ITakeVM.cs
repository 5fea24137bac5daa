using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Take VM interface
    /// </summary>
    public interface ITakeVM : IDisposable
    {
        /// <summary>
        /// Gets a value indicating if this take has been newly recorded, or if it's been opened before or reloaded
        /// </summary>
        public bool IsNew { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has no thumbnail.
        /// </summary>
        public bool HasNoThumbnail { get; set; }

        /// <summary>
        /// Gets if the summary has comments
        /// </summary>
        bool HasComments { get; }

        /// <summary>
        /// Gets if this value is open.
        /// </summary>
        bool IsOpen { get; set; }

        /// <summary>
        /// Thumbnail overlay text.
        /// </summary>
        string ThumbnailOverlayText { get; }

        /// <summary>
        /// Get our verb-based menu items VM.
        /// </summary>
        ReadOnlyObservableCollection<IDelegatedMenuItem> MenuItems { get; }

        /// <summary>
        /// Gets the date as a string.
        /// </summary>
        string DateString { get; }

        /// <summary>
        /// Gets the time of day as a string
        /// </summary>
        string TimeOfDayString { get; }

        /// <summary>
        /// Gets the formatted take time.
        /// </summary>
        string TakeTime { get; }

        /// <summary>
        /// Gets or sets the student name.
        /// </summary>
        string StudentName { get; set; }

        /// <summary>
        /// Maximum rotational force of the take, stored as an integer.
        /// </summary>
        int MaximumRotationalForce { get; set; }

        /// <summary>
        /// The take ID.
        /// </summary>
        public int TakeID { get; }

        /// <summary>
        /// Gets the date this take occurred
        /// </summary>
        DateTime Date { get; }

        /// <summary>
        /// Summary data for the take.
        /// </summary>
        TakeDataSummary Summary { get; }

        /// <summary>
        /// Gets the title of the club used for this take.
        /// </summary>
        string ClubTitle { get; }

        /// <summary>
        /// Gets the video source. May be null if there is no video.
        /// </summary>
        IVideoSource VideoSource { get; }

        /// <summary>
        /// Gets the id of the student session this take is associated to  Gets -1 if the take is not associated with any session or could not
        /// </summary>
        int? StudentSessionId { get; }

        /// <summary>
        /// The URI for the thumbnail image like a .jpg.
        /// Empty if none is available.
        /// </summary>
        string ThumbnailURI { get; }

        /// <summary>
        /// Gets a comment attached to the take.
        /// Empty if there is no comment.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Gets the if of the group session this take is associated to.  Gets -1 if the take is not associated with any session or could not
        /// </summary>
        int? GroupSessionId { get; }

        /// <summary>
        /// Gets or sets the rating associated with this take.
        /// </summary>
        public RatingEnum Rating { get; set; }

        /// <summary>
        /// The selected club id for this take.
        /// </summary>
        int? SelectedClubID { get; }
        /// <summary>
        /// Saves comment as the take's comment, which is then read back through Comment.
        /// </summary>
        void SaveComment(string comment);
        /// <summary>
        /// Called when the club selected for this take changes.
        /// </summary>
        void OnClubChanged(IGolfClubVM club);

        /// <summary>
        /// Sport of the take. It is read-only, while Activity and SportName can be set.
        /// </summary>
        public SportEnum Sport { get; }
        public ActivityEnum Activity { get; set; }
        public string DescriptionOfActivity { get; }
        public string ShortDescriptionOfActivity { get; }
        public SessionModeEnum SessionMode { get; }
        /// <summary>
        /// Identifier of the take on the online service.
        /// </summary>
        public int OnlineID { get; set; }
        public string SportName { get; set; }
        public bool ShowClub { get; set; }
        /// <summary>
        /// Launch monitor used for the take.
        /// </summary>
        public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }
        /// <summary>
        /// Null when no shaft is set.
        /// </summary>
        public PelviRaShaftEnum? PelviRaShaft { get; set; }
        /// <summary>
        /// Changes the take's club by id. OnClubChanged instead takes a club view model.
        /// </summary>
        public void ChangeClub(int id);
        /// <summary>
        /// Whether the take includes motion capture. It matches the filter in
        /// IMotionCaptureFilterVM.
        /// </summary>
        public bool HasMotionCapture { get; set; }
        /// <summary>
        /// Station the take came from. It is null when there is none.
        /// </summary>
        Guid? StationId { get; }
    }
}
