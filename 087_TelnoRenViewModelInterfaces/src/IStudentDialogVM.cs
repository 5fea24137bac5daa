using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Dialog that creates or edits a student: personal details, handedness, handicap, foot length
    /// and center of mass. The Show* flags say which optional fields the view shows.
    /// </summary>
    public interface IStudentDialogVM : IDialogVM
    {
        ICommand SaveCommand { get; }
        ICommand CancelCommand { get; }

        string Firstname { get; set; }
        string Lastname { get; set; }
        string Email { get; set; }
        string BirthDate { get; set; }
        string Phone { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string Handicap { get; set; }
        bool LeftHanded { get; set; }

        bool ShowHandicapOption { get; }
        bool ShowHandednessOption { get; }
        bool ShowCenterOfMassOption { get; }
        bool ShowFootLengthOption { get; }
        bool ShowUserInfoColumn { get; }

        double FootLength { get; set; }
        string FootLengthText { get; }
        double CenterOfMassX { get; set; }
        double CenterOfMassY { get; set; }
        double CenterOfMassZ { get; set; }
        string CenterOfMassXText { get; }
        string CenterOfMassYText { get; }
        string CenterOfMassZText { get; }
    }
}
