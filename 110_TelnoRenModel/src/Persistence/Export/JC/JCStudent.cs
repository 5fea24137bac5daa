using System.Collections.Generic;

namespace TelnoRen.Model.Persistence.Export.JC;

/// <summary>
/// Record for importing a person of the JC database, with the video clips that belong to them.
/// </summary>
public sealed class JCStudent
{
    public int ID { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Address { get; set; }
    public string Address2 { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public bool LeftHanded { get; set; }
    public JCRole Role { get; set; }
    public int LastLessonNumber { get; set; }
    public string Comment { get; set; }
    public int InstructorID { get; set; }
    public List<JCVideo> Videos { get; set; }
}
