/*
 * Builds the display model for one entry in a student-or-group picker, which is either a single
 * student or a student group. Both public constructors delegate to a private one that stores the
 * id, name and contact texts, and formats foot length and center-of-mass height in the unit system
 * chosen in the general settings. Each public constructor then fills StudentDetails and the sport
 * flags. Which id is set decides IsStudent and IsGroup. SelectItemCommand raises
 * SelectItemRequested with this instance so a listener can react to the choice.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using System.Windows.Input;
using UnitsNet;

namespace TelnoRen.ViewModel.General;

public sealed class StudentOrGroupVM : ReactiveObject, IStudentOrGroupVM, IEnableLogger
{
    private ICommand? _selectItemCommand;

    /// <summary>
    /// Group entry: the group name is used as both the full and short name, and no student data is
    /// passed. Foot length 0 therefore gives "-", and the null center of mass gives the localized
    /// default text.
    /// </summary>
    public StudentOrGroupVM(
        StudentGroup studentGroup,
        List<Student> studentsInGroup,
        MotionCatalyst.Settings.Program.GeneralSettings generalSettings
        ) : this(null, studentGroup.Id, studentGroup.Name, studentGroup.Name, null, null, null, 0, null, generalSettings)
    {
        StudentsInGroup = studentsInGroup;
        StudentDetails = new StudentDetails();
        HasSportsAssociated = false;
    }
        
    /// <summary>
    /// Student entry: foot length is rounded to whole millimetres, and the center-of-mass height is
    /// passed only when the student has a center of mass.
    /// </summary>
    public StudentOrGroupVM(
        Student student,
        MotionCatalyst.Settings.Program.GeneralSettings generalSettings
        ) : this(student.Id, null, student.FullName, GetStudentShortName(student), student.Handedness?.ToString(), student.Handicap,
                 student.Email, (int)Math.Round(student.FootLength.Millimeters),
                 student.CenterOfMass?.Z is Length comZ ? (int)Math.Round(comZ.Millimeters) : null, generalSettings)
    {
        StudentDetails = new StudentDetails
        {
            FirstName = student.FirstName,
            LastName = student.LastName,
            BirthYear = student.BirthYear,
            Handicap = student.Handicap,
            Phone = student.Phone,
            Email = student.Email,
            Address = student.Address,
            Address2 = student.Address2,
            Address3 = student.Address3,
            FootLengthMm = (int)Math.Round(student.FootLength.Millimeters),
            IsReadOnly = student.ReadOnly
        };
        // The sport flags decide which details the selection screen shows; sports not loaded count as none.
        IsGolfRelated = student.Sports?.Any(s => s.Sport == SportEnum.Golf) == true;
        IsBaseballRelated = student.Sports?.Any(s => s.Sport == SportEnum.Baseball) == true;
        IsSkiJumpRelated = student.Sports?.Any(s => s.Sport == SportEnum.SkiJump) == true;
        HasSportsAssociated = student.Sports?.Any() == true;
    }

    /// <summary>
    /// Name and shortenedName must not be null; handedness, handicap, email and the center-of-mass
    /// height are optional.
    /// </summary>
    private StudentOrGroupVM(
        int? studentID,
        int? groupID,
        string name,
        string shortenedName,
        string? handednessText,
        string? handicapText,
        string? email,
        int footLengthMm,
        int? centerOfMassZMm,
        MotionCatalyst.Settings.Program.GeneralSettings generalSettings)
    {
        StudentID = studentID;
        GroupID = groupID;
        Name = name ?? throw new ArgumentNullException(nameof(name));
        HandednessText = handednessText;
        HandicapText = handicapText;
        Email = email;
        ShortenedName = shortenedName ?? throw new ArgumentNullException(nameof(shortenedName));

        HasSportsAssociated = false;

        // For example, 254 mm gives 25.4 with "0.##" and the text "25.4 cm" in metric, or 10 and
        // the text 10" in imperial units.
        double footLength = generalSettings.Units == MelraLin.MotionCatalyst.DomainModel.UnitSystemType.Metric ?
            Length.FromMillimeters(footLengthMm).Centimeters :
            Length.FromMillimeters(footLengthMm).Inches;
               
        // A foot length of 0 is treated as not set and shown as "-" instead of "0 cm".
        if(footLengthMm != 0)
        {
            FootLengthText = footLength.ToString("0.##") + (generalSettings.Units == MelraLin.MotionCatalyst.DomainModel.UnitSystemType.Metric ? " cm" : "\"");
        }
        else
        {
            FootLengthText = "-";
        }

        if(centerOfMassZMm != null)
        {
            double comZ = generalSettings.Units == MelraLin.MotionCatalyst.DomainModel.UnitSystemType.Metric ?
                Length.FromMillimeters(centerOfMassZMm.Value).Centimeters :
                Length.FromMillimeters(centerOfMassZMm.Value).Inches;

            // Whole values drop their decimals, so 1000 mm in metric reads "CoM Z: 100 cm".
            CenterOfMassZText = "CoM Z: " + comZ.ToString("0.##") + (generalSettings.Units == MelraLin.MotionCatalyst.DomainModel.UnitSystemType.Metric ? " cm" : "\"");
        }
        else
        {
            CenterOfMassZText = Loc.Service.GetString("User.Label.CenterOfMassZDefault");
        }
    }

    public string CenterOfMassZText { get; }

    public string? Email { get; }
    public int? GroupID { get; }
    public string? HandednessText { get; }
    public string? HandicapText { get; }
    public string FootLengthText { get; }
    /// <summary>
    /// Each public constructor sets exactly one of the two ids, so exactly one of IsGroup and
    /// IsStudent is true.
    /// </summary>
    public bool IsGroup => GroupID.HasValue;
    public bool IsStudent => StudentID.HasValue;
    public string Name { get; }
    public string ShortenedName { get; }
    public StudentDetails StudentDetails { get; }

    /// <summary>
    /// Only the group constructor sets this list; it stays null for a student entry.
    /// </summary>
    public List<Student> StudentsInGroup { get; }

    public int? StudentID { get; }

    public override string ToString()
    {
        // A missing StudentID is taken to mean a group entry.
        if (!StudentID.HasValue)
        {
            return $"Group #{GroupID}, name [{Name}]";
        }

        return $"Student #{StudentID}, name [{Name}]";
    }

    private static string GetStudentShortName(Student s)
    {
        string result;

        // A student named Anna Berg gives "A. Berg"; a blank first name gives "?. Berg".
        result = (string.IsNullOrWhiteSpace(s.FirstName) ? "?" : s.FirstName.First().ToString()) + ". " + s.LastName;

        return result;
    }

    /// <summary>
    /// These are plain auto-properties, so changing them raises no property-change notification.
    /// </summary>
    public bool IsSelected { get; set; }
    public bool IsGolfRelated { get; set; }
    public bool IsSkiJumpRelated { get; set; }
    public bool IsBaseballRelated { get; set; }
    public bool HasSportsAssociated { get; set; }


    /// <summary>
    /// The command is created on first access and then reused for every later call.
    /// </summary>
    public ICommand SelectItemCommand => _selectItemCommand ??= ReactiveCommand.Create(() =>
    {
        SelectItemRequested?.Invoke(this);
    });

    public event Action<IStudentOrGroupVM>? SelectItemRequested;
}
