/*
 * Status panel for one view port. It shows info text, student and club names, a club choice from a
 * tree list and a rating. Sports and activities come from read-only observable lists, each with a
 * settable selection. Nested view models cover bodyweight and changing the student, and
 * CloseSwingCommand closes the swing. Flags control which selectors and fields appear, whether
 * playback mode is on, and whether the take is null or read-only. The interface is disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;

using ReactiveUI;

using Splat;

using TelnoRen.ViewModel.Interfaces.Analysis;

namespace TelnoRen.ViewModel.Interfaces;

public interface IViewPortStatusPanelVM : IReactiveObject, IEnableLogger, IDisposable
{
    bool StatusVisible { get; set; }

    string InfoText { get; set; }

    ReadOnlyObservableCollection<ITreeViewItemVM> Clubs { get; }

    bool ClubsMenuChecked { get; set; }
    Club SelectedClub { get; set; }

    string StudentName { get; set; }
    string ClubName { get; set; }

    ICommand CloseSwingCommand { get; }

    bool IsInPlaybackMode { get; set; }

    RatingEnum Rating { get; set; }
    bool ShowRating { get; }

    bool ShowClubSelector { get; set; }

    ReadOnlyObservableCollection<ISportDescriptionVM> Sports { get; }
    ReadOnlyObservableCollection<IActivityDescriptionVM> Activities { get; }

    ISportDescriptionVM SelectedSport { get; set; }
    IActivityDescriptionVM SelectedActivity { get; set; }
    IBodyweightViewPortVM BodyweightViewPort { get; set; }

    IChangeStudentViewPortStatusPanelVM ChangeStudentViewPort { get; }
    
    string SportName { get; }

    bool ShowActivitySelector { get; set; }

    bool ActivitySelectorIsEnabled { get; set; }

    bool ShowStudentName { get; }

    bool IsTakeNullOrReadOnly { get; }
}
