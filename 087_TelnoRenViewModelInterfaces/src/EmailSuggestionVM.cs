/*
 * Holds a first name, last name and email for suggestion lists, filled from a Student or set
 * directly, and tests whether any of the three contains typed text.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;

namespace TelnoRen.ViewModel.Interfaces;

public sealed class EmailSuggestionVM
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Email { get; set; }

    /// <summary>
    /// Null parts concatenate as empty, so a missing first name gives a leading space.
    /// </summary>
    public string FullName => FirstName + " " + LastName;

    public EmailSuggestionVM()
    {
    }

    public EmailSuggestionVM(Student student)
    {
        this.FirstName = student.FirstName;
        this.LastName = student.LastName;
        this.Email = student.Email;
    }

    /// <summary>
    /// Tests each field in turn, ignoring case. A null field is skipped because the lifted
    /// comparison with null is false. An empty substring matches any non-null field, since IndexOf
    /// returns 0.
    /// </summary>
    public bool Matches(string substring)
    {
        if (this.FirstName?.IndexOf(substring, StringComparison.InvariantCultureIgnoreCase) >= 0)
            return true;

        if (this.LastName?.IndexOf(substring, StringComparison.InvariantCultureIgnoreCase) >= 0)
            return true;

        if (Email?.IndexOf(substring, StringComparison.InvariantCultureIgnoreCase) >= 0)
            return true;
        return false;
    }
}
