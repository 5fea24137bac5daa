/*
 * Five roles; Student is zero and therefore the default value.
 */
namespace TelnoRen.Model.Persistence.Export.JC;

public enum JCRole
{
    Student,
    Instructor,
    Pro,
    WomanExample,
    Visitor
}
