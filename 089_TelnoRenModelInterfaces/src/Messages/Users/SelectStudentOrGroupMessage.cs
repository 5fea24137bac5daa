/*
 * Carries one read-only flag, ShowNextViewToolbar, which the parameterless constructor sets to
 * false and the other constructor copies from its argument.
 */
namespace TelnoRen.Model.Interfaces.Messages.Users;

public sealed record SelectStudentOrGroupMessage
{
	public SelectStudentOrGroupMessage()
	{
		ShowNextViewToolbar = false;
	}

	public SelectStudentOrGroupMessage( bool showNextViewToolbar )
	{
		ShowNextViewToolbar = showNextViewToolbar;
	}

	public bool ShowNextViewToolbar
	{
		get;
	}
}
