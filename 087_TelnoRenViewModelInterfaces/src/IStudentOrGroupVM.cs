/*
 * Describes an entry that is either a student or a group, with nullable IDs, display texts and
 * student details; IsStudent and IsGroup tell the two apart.
 */
using TelnoRen.Model.Interfaces.Entities;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IStudentOrGroupVM
    {
        /// <summary>
        /// Both IDs are nullable, so an entry can lack either one.
        /// </summary>
        int? StudentID { get; }
        int? GroupID { get; }
        string Name { get; }

        string HandednessText { get; }
        string HandicapText { get; }
        string FootLengthText { get; }
        string CenterOfMassZText { get; }
        string Email { get; }
        string ShortenedName { get; }

        StudentDetails StudentDetails { get; }

        bool IsStudent { get; }

        bool IsGroup { get; }
    }
}
