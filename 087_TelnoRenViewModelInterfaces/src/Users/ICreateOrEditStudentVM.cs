/*
 * The form that creates or edits one student: names, contact, addresses, handicap, handedness,
 * body measurements and sports, with SaveCommand and a PostSaveStudentRequested event for the
 * host. StartMode receives a CreateOrEditStudentMessage to start the form. Read-only Show flags
 * accompany the handicap, handedness, center-of-mass and foot-length fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;

namespace TelnoRen.ViewModel.Interfaces.Users;

public interface ICreateOrEditStudentVM
{
    string FirstName { get; set; }
    string LastName { get; set; }

    /// <summary>
    /// Nullable, so null stands for no gender chosen.
    /// </summary>
    GenderEnum? StudentGender { get; set; }

    string Phone { get; set; }
    string Email { get; set; }

    string Address { get; set; }
    string Address2 { get; set; }
    string Address3 { get; set; }

    string Handicap { get; set; }
    bool LeftHanded { get; set; }

    bool ShowHandicap { get; }

    bool ShowHandedness { get; }

    bool ShowCenterOfMass { get; }
    bool ShowFootLength { get; }

    /// <summary>
    /// Each numeric measurement has a read-only Text companion; only the number is settable.
    /// </summary>
    double FootLength { get; set; }
    string FootLengthText { get; }

    double CenterOfMassX { get; set; }
    double CenterOfMassY { get; set; }
    double CenterOfMassZ { get; set; }

    string CenterOfMassXText { get; }
    string CenterOfMassYText { get; }
    string CenterOfMassZText { get; }

    /// <summary>
    /// Weight is nullable, so a missing weight is distinct from zero.
    /// </summary>
    double? Weight { get; set; }
    string WeightText { get; }

    Student CurrentStudent { get; set; }

    ICommand SaveCommand { get; }
    event Action PostSaveStudentRequested;

    /// <summary>
    /// With no getter, the chosen sport cannot be read back here; chosen sports are listed in
    /// SortedSelectedSports.
    /// </summary>
    ISportDescriptionVM SelectedSport { set;  }     // This is the setter that gets called by the xaml
    bool IsSearchingSports { get; }
    string SportsSearchText { get; set; }
    bool AllowToSelectSports { get; }
    ReadOnlyObservableCollection<ISportDescriptionVM> SortedFilteredSports { get; }

    ReadOnlyObservableCollection<ISportDescriptionVM> SortedSelectedSports { get; }

    string Title { get; }

    /// <summary>
    /// Add or remove the selected sport from the sorted selected sport collection.
    /// </summary>
    void AddOrRemoveSelectedSport(ISportDescriptionVM sportVM);

    void StartMode(CreateOrEditStudentMessage request);
}
