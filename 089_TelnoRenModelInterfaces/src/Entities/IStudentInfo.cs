/*
 * Database entity for a student: contact details, handicap, handedness and body measurements.
 */
namespace TelnoRen.Model.Interfaces.Entities
{
    public interface IStudentInfo : IDatabaseEntity
    {


        string Address { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string BirthYear { get; set; }
        string Email { get; set; }
        string FirstName { get; set; }
        /// <summary>
        /// FullName has no setter; it is read-only here.
        /// </summary>
        string FullName { get; }
        string Handicap { get; set; }
        string Info { get; set; }
        bool IsLeftHanded { get; set; }
        string LastName { get; set; }
        string Phone { get; set; }

        /// <summary>
        /// Length of the foot in millimeters.
        /// </summary>
        int FootLengthMm { get; set; }

        /// <summary>
        /// The centre-of-mass coordinates are nullable, so null means no value was stored.
        /// </summary>
        int? CenterOfMassXMm { get; set; }

        int? CenterOfMassYMm { get; set; }

        int? CenterOfMassZMm { get; set; }
    }
}
