namespace TelnoRen.Common
{
	// IMPORTANT: UI order in MailSender view
	public enum MailProvider
	{
		/// <summary>
		/// Outlook is value 0, so an unset MailProvider reads as Outlook.
		/// </summary>
		Outlook,
		Gmail,
		Aol,
		Manual,
		/// <summary>
		/// Any mail service the computer offers: needs no account details, so mail settings without
		/// an email and password still count as valid.
		/// </summary>
		AnyService
	}
}
