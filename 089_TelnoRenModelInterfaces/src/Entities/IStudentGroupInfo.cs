/*
 * A database entity for a student group that adds only a settable name.
 */
namespace TelnoRen.Model.Interfaces.Entities
{
    public interface IStudentGroupInfo : IDatabaseEntity
    {
        string Name { get; set; }
    }
}
