/*
 * Has no members, so any two instances are equal as records.
 */
namespace TelnoRen.Model.Interfaces.Messages.Users
{
    public sealed record ChooseNewStudentOrGroupMessage;
}
