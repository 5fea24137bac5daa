/*
 * The constructor used sets IsNew: the parameterless one makes it true and leaves Id at 0, while
 * the id constructor makes it false.
 */
namespace TelnoRen.Model.Interfaces.Messages.Users;

public sealed record CreateOrEditStudentMessage
{
	public CreateOrEditStudentMessage()
	{
		this.IsNew = true;
	}

	public CreateOrEditStudentMessage( int id )
	{
		this.Id = id;
		this.IsNew = false;
	}

	public bool IsNew
	{
		get;
	}
	public int Id
	{
		get;
	}
}
