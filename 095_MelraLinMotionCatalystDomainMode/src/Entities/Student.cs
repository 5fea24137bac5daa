/*
 * Maps a student profile with contact details, handedness, body measurements and links to an
 * instructor, groups, sessions and sports. Most mapped setters route through SetValue with the
 * backing field and property name, and FirstName and LastName also raise a change for the computed
 * FullName. Measurements are stored as integer millimetres or double kilograms and exposed as
 * UnitsNet Length and Mass values, with null kept as null. Membership rows in StudentGroup_Student
 * are written from this side, while sessions and sports are owned children deleted with the
 * student or when removed from their sets.
 */
using System.Text;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("Student", Lazy = true)]
public class Student : EntityBaseClass, IStudentInfo
{
    public Student() { }

    /// <summary>
    /// Sets only contact, handedness and body fields; gender, weight, instructor and ReadOnly keep
    /// their defaults. An omitted foot length stays 0 mm, while omitted centre-of-mass values stay
    /// null.
    /// </summary>
    public Student(string firstName, string lastName, string birth, string handicap, string phone, string email, bool leftHanded, string address,
        string? address2 = null,
        string? address3 = null,
        int footLengthMm = 0,
        int? centerOfMassXMm = null,
        int? centerOfMassYMm = null,
        int? centerOfMassZMm = null) : this()
    {
        FirstName = firstName;
        LastName = lastName;
        BirthYear = birth;
        Handicap = handicap;
        Phone = phone;
        Email = email;
        IsLeftHanded = leftHanded;
        Address = address;
        Address2 = address2;
        Address3 = address3;
        FootLengthMm = footLengthMm;
        CenterOfMassXMm = centerOfMassXMm;
        CenterOfMassYMm = centerOfMassYMm;
        CenterOfMassZMm = centerOfMassZMm;
    }

    /// <summary>
    /// Non-inverse side of the many-to-many, so adding or removing a group here is what inserts or
    /// deletes rows in StudentGroup_Student; changing StudentGroup.Students alone does not.
    /// </summary>
    [HasAndBelongsToMany(
        typeof(StudentGroup),
        ColumnKey = "StudentID",
        Table = "StudentGroup_Student",
        ColumnRef = "GroupID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.SaveUpdate,
        Lazy = true,
        Inverse = false)]
    public virtual ICollection<StudentGroup> Groups { get; private set; } = [];

    /// <summary>
    /// Inverse, so the StudentID column is written from each StudentSession's Student property;
    /// AllDeleteOrphan deletes sessions removed from this set and those of a deleted student.
    /// Sessions load lazily in batches of 10.
    /// </summary>
    [HasMany(
        typeof(StudentSession),
        ColumnKey = "StudentID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
        Lazy = true,
        BatchSize = 10,
        Inverse = true)]
    public virtual ICollection<StudentSession> Sessions { get; private set; } = [];

    /// <summary>
    /// Typed as the interface but mapped to StudentSport rows, with the same inverse and
    /// orphan-deletion rules as Sessions.
    /// </summary>
    [HasMany(
        typeof(StudentSport),
        ColumnKey = "StudentID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
        Lazy = true,
        BatchSize = 10,
        Inverse = true)]
    public virtual ICollection<IStudentSport> Sports { get; set; } = [];

    /// <summary>
    /// Backing fields for the properties below, most of them passed by reference to SetValue.
    /// </summary>
    private string _address;
    private string _address2;
    private string _address3;
    private string _birthYear;
    private string _email;
    private string _firstName;
    private string _handicap;
    private bool _isLeftHanded;
    private string _lastName;
    private string _phone;
    private int _footLengthMm;
    private double? _userWeightKg;
    private int? _centerOfMassXMm;
    private int? _centerOfMassYMm;
    private int? _centerOfMassZMm;
    private GenderEnum? _gender;

    [Property]
    public virtual string Address
    {
        get => _address;
        set => this.SetValue(ref _address, value, false, nameof(Address));
    }

    [Property]
    public virtual string? Address2
    {
        get => _address2;
        set => this.SetValue(ref _address2, value, false, nameof(Address2));
    }

    [Property]
    public virtual string? Address3
    {
        get => _address3;
        set => this.SetValue(ref _address3, value, false, nameof(Address3));
    }

    [Property]
    public virtual string BirthYear
    {
        get => _birthYear;
        set => this.SetValue(ref _birthYear, value, false, nameof(BirthYear));
    }

    [Property]
    public virtual string? Email
    {
        get => _email;
        set => this.SetValue(ref _email, value, false, nameof(Email));
    }

    [Property]
    public virtual string FirstName
    {
        get => _firstName;
        set
        {
            // FullName has no field of its own and is derived from FirstName and LastName, so its
            // change is raised separately after the name is stored.
            this.SetValue(ref _firstName, value, false, nameof(FirstName));
            this.RaisePropertyChanged(() => FullName);
        }
    }

    /// <summary>
    /// Concatenation turns null into empty text: "Ann" with a null LastName gives "Ann ", while
    /// "Ann" and "Lee" give "Ann Lee".
    /// </summary>
    public virtual string FullName => FirstName + " " + LastName;

    [Property]
    public virtual string? Handicap
    {
        get => _handicap;
        set => this.SetValue(ref _handicap, value, false, nameof(Handicap));
    }

    [PrimaryKey(PrimaryKeyType.Identity, "StudentID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [BelongsTo("InstructorID", Type = typeof(Instructor), Cascade = CascadeEnum.SaveUpdate)]
    public virtual Instructor Instructor { get; set; }

    /// <summary>
    /// Stored in the IsLinks column rather than in one named after the property.
    /// </summary>
    [Property("IsLinks")]
    public virtual bool IsLeftHanded
    {
        get => _isLeftHanded;
        set => this.SetValue(ref _isLeftHanded, value, false, nameof(IsLeftHanded));
    }

    [Property]
    public virtual string LastName
    {
        get => _lastName;
        set
        {
            // Same reason as in FirstName: FullName depends on this value too.
            this.SetValue(ref _lastName, value, false, nameof(LastName));
            this.RaisePropertyChanged(() => FullName);
        }
    }

    [Property]
    public virtual string? Phone
    {
        get => _phone;
        set => this.SetValue(ref _phone, value, false, nameof(Phone));
    }

    [Property]
    public virtual int FootLengthMm
    {
        get => _footLengthMm;
        set => this.SetValue(ref _footLengthMm, value, false, nameof(FootLengthMm));
    }

    /// <summary>
    /// Derived on each read from the integer millimetres; 265 gives 265 mm (0.265 m), and the
    /// default 0 gives a zero length.
    /// </summary>
    public virtual Length FootLength => Length.FromMillimeters(FootLengthMm);

    [Property]
    public virtual int? CenterOfMassXMm
    {
        get => _centerOfMassXMm;
        set => this.SetValue(ref _centerOfMassXMm, value, false, nameof(CenterOfMassXMm));
    }

    /// <summary>
    /// Null millimetres give a null Length rather than zero, so an unknown value stays distinct
    /// from a real 0 mm.
    /// </summary>
    public virtual Length? CenterOfMassX => CenterOfMassXMm == null ? null : Length.FromMillimeters(CenterOfMassXMm.Value);

    [Property]
    public virtual int? CenterOfMassYMm
    {
        get => _centerOfMassYMm;
        set => this.SetValue(ref _centerOfMassYMm, value, false, nameof(CenterOfMassYMm));
    }

    public virtual Length? CenterOfMassY => CenterOfMassYMm == null ? null : Length.FromMillimeters(CenterOfMassYMm.Value);

    [Property]
    public virtual int? CenterOfMassZMm
    {
        get => _centerOfMassZMm;
        set => this.SetValue(ref _centerOfMassZMm, value, false, nameof(CenterOfMassZMm));
    }

    public virtual Length? CenterOfMassZ => CenterOfMassZMm == null ? null : Length.FromMillimeters(CenterOfMassZMm.Value);
        
    [Property]
    public virtual bool ReadOnly { get; set; }

    [Property]
    public virtual GenderEnum? Gender
    {
        get => _gender;
        // Assigns the field directly instead of going through SetValue as the other profile
        // setters do.
        set => _gender = value;
    }

    [Property("UserWeightKg")]
    public virtual double? UserWeightKg
    {
        get => _userWeightKg;
        set => this.SetValue(ref _userWeightKg, value, false, nameof(UserWeightKg));
    }

    /// <summary>
    /// Null kilograms stay null; 72.5 gives a Mass of 72.5 kg.
    /// </summary>
    public virtual Mass? UserWeight => UserWeightKg == null ? null : Mass.FromKilograms(UserWeightKg.Value);

    /// <summary>
    /// Lists contact and profile fields plus weight; foot length, centre of mass and the related
    /// collections are left out, so no collection is loaded.
    /// </summary>
    public override string ToString()
    {
        var x = new StringBuilder();
        x.AppendLine(" --- Student object --- ");
        x.AppendLine($"First and last name: {FirstName} {LastName}");
        x.AppendLine($"Birth year: {BirthYear}");
        x.AppendLine($"Handicap: {Handicap}");
        x.AppendLine($"Phone: {Phone}");
        x.AppendLine($"Email: {Email}");
        x.AppendLine($"Is left-handed: {IsLeftHanded}");
        x.AppendLine($"Address (1): {Address}");
        x.AppendLine($"Address (2): {Address2}");
        x.AppendLine($"Address (3): {Address3}");
        x.AppendLine($"Read Only: {ReadOnly}");
        x.AppendLine($"Gender: {Gender}");
        x.AppendLine($"Weight: {UserWeight}");

        return x.ToString();
    }
}
