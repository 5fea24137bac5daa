/*
 * Holds a group's Id and Name, with IsNew telling which constructor built it.
 */
namespace TelnoRen.Model.Interfaces.Messages.Users
{
    public sealed record CreateOrEditGroupMessage
    {
        public bool IsNew { get; }
        public int Id { get; }
        public string Name { get;}

        /// <summary>
        /// Leaves Id at zero and Name null.
        /// </summary>
        public CreateOrEditGroupMessage()
        {
            IsNew = true;
        }
        public CreateOrEditGroupMessage(int id, string name)
        {
            Id = id;
            Name = name;
            IsNew = false;
        }
    }
}
