/*
 * Populates a viewport status panel with sample text and flags. It sets a student name, club,
 * rating, playback mode and visible selectors, and adds nested design view models for the
 * bodyweight and change-student panels. The class derives from ReactiveObject, but its
 * auto-properties raise no change notifications, so values set after construction do not refresh
 * bindings. The second class only holds two panel slots, which start null, and a Dispose that does
 * nothing.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using ReactiveUI;
using TelnoRen.ViewModel.Design.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;

namespace TelnoRen.ViewModel.Design
{
    public class ViewPortStatusPanelDesignVM : ReactiveObject, IViewPortStatusPanelVM
    {
        public ViewPortStatusPanelDesignVM()
        {
            // Sample values. Everything not set here keeps its type default.
            StatusVisible = true;
            InfoText = "Info Text";
            StudentName = "Ola Nordmann";
            ClubName = "Test Club";
            Rating = RatingEnum._2;
            IsInPlaybackMode = true;

            ShowSportsSelector = true;
            ShowActivitySelector = true;

            // A fresh nested instance for each panel.
            BodyweightViewPort = new BodyweightViewPortDesignVM();

            ChangeStudentViewPort = new ChangeStudentViewPortStatusPanelDesignVM();
            // ShowStudentName and IsTakeNullOrReadOnly are get-only, so they are fixed here.
            ShowStudentName = true;
            IsTakeNullOrReadOnly = false;
        }

        public bool StatusVisible { get; set; }
        public string InfoText { get; set; }
        
        /// <summary>
        /// Never assigned, and the same holds for Sports and Activities, so all three stay null.
        /// </summary>
        public ReadOnlyObservableCollection<ITreeViewItemVM> Clubs { get; set; }
        public bool ClubsMenuChecked { get; set; }
        public Club SelectedClub { get; set; }
        public string StudentName { get; set; }
        public IChangeStudentViewPortStatusPanelVM ChangeStudentViewPort { get; }
        public string ClubName { get; set; }
        public ICommand CloseSwingCommand { get; private set; }
      
        public bool IsInPlaybackMode { get; set; }

        public RatingEnum Rating { get; set; }
        /// <summary>
        /// Has a private setter but is never set, so it reads false.
        /// </summary>
        public bool ShowRating { get; private set; }
        
        public bool ShowClubSelector { get; set; }


        public ReadOnlyObservableCollection<ISportDescriptionVM> Sports { get; private set; }
        public ReadOnlyObservableCollection<IActivityDescriptionVM> Activities { get; private set; }

        public ISportDescriptionVM SelectedSport { get; set; }
        public IActivityDescriptionVM SelectedActivity { get; set; }
        public IBodyweightViewPortVM BodyweightViewPort { get; set; }

        public bool ShowSportsSelector { get; }
        public string SportName { get; set; }
        public bool SportSelectorIsEnabled { get; set; }

        public bool ShowActivitySelector { get; set; }
        public bool ActivitySelectorIsEnabled { get; set; }
        public bool ShowStudentName { get; }
        public bool IsTakeNullOrReadOnly { get; }

        /// <summary>
        /// Owns nothing to dispose.
        /// </summary>
        public void Dispose()
        {
            
        }
    }

    /// <summary>
    /// Starts with both ViewPortA and ViewPortB null until a caller assigns them.
    /// </summary>
    public sealed class ViewPortStatusPanelDesignVMs : ReactiveObject, IViewPortStatusPanelVMs
    {
        public IViewPortStatusPanelVM ViewPortA { get; set; }
        public IViewPortStatusPanelVM ViewPortB { get; set; }

        public void Dispose()
        {
             
        }
    }
}
