namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;
using System.Collections.Generic;

/// <summary>
/// Details of a student, including foot length and centre of mass, which are given in millimetres.
/// </summary>
public interface IStudentInfo : IDatabaseEntity, IEquatable<IDatabaseEntity>
{
    string Address { get; set; }
    string Address2 { get; set; }
    string Address3 { get; set; }

    string BirthYear { get; set; }

    string Email { get; set; }

    string FirstName { get; set; }

    /// <summary>
    /// FullName is read-only; implementers build it from the other name fields.
    /// </summary>
    string FullName { get; }
    string Handicap { get; set; }
    bool IsLeftHanded { get; set; }
    string LastName { get; set; }

    string Phone { get; set; }
    
    /// <summary>
    /// Measured in millimetres.
    /// </summary>
    int FootLengthMm { get; set; }
    
    /// <summary>
    /// Center of Mass in X axis (mm).
    /// </summary>
    int? CenterOfMassXMm { get; set; }
    
    /// <summary>
    /// Center of Mass in Y axis (mm).
    /// </summary>
    int? CenterOfMassYMm { get; set; }
    
    /// <summary>
    /// Center of Mass in Z axis (mm).
    /// </summary>
    int? CenterOfMassZMm { get; set; }
    
    /// <summary>
    /// A student can have several sports.
    /// </summary>
    ICollection<IStudentSport> Sports { get; set; }

    bool ReadOnly { get; set; }
    
    GenderEnum? Gender { get; set; }
}
