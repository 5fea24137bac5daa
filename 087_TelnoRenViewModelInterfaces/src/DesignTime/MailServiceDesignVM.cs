/*
 * Implements IMailService for design time with only an empty constructor.
 */
namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class MailServiceDesignVM : IMailService
	{
		public MailServiceDesignVM()
		{
		}
	}
}
