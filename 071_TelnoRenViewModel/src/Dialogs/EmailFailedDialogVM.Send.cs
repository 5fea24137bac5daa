namespace TelnoRen.ViewModel.Dialogs;

using System;
using System.IO;
using System.Linq;
using Ookii.Dialogs.Wpf;
using MotionCatalyst.Logging;

/// <summary>
/// The rest of the failed-mail dialog: the recipient it shows and the two ways out besides Cancel,
/// sending the same message again or saving its attachment to a file.
/// </summary>
public sealed partial class EmailFailedDialogVM
{
	/// <summary>
	/// The recipients of the failed message, as the mail header writes them.
	/// </summary>
	public string To => _msg.Message?.To.ToString() ?? string.Empty;

	/// <summary>
	/// Sends the failed message again with the same recipients, subject, body and attachments; a new
	/// failure opens a new dialog through the mail service's MailFailed event.
	/// </summary>
	private void Retry()
	{
		var message = _msg.Message;
		if (message == null || _mailSettings == null)
		{
			_messageDialogService.ShowErrorDialog("Email", "The email can no longer be sent.");
			RaiseCloseDialog();
			return;
		}

		_mailService.SendMail(
			_mailSettings,
			message.To.ToString(),
			message.CC.Select(c => c.Address).ToList(),
			message.Subject,
			message.Body,
			message.Attachments.ToList());
		RaiseCloseDialog();
	}

	/// <summary>
	/// Saves the message's attachment (the lesson) to a file the user picks, named after the student,
	/// so it can be sent another way; the message then leaves the mail queue and the dialog closes.
	/// Cancelling the file dialog keeps this dialog open.
	/// </summary>
	private void SaveFile()
	{
		var attachment = _msg.Message?.Attachments.FirstOrDefault();
		if (attachment == null)
		{
			_messageDialogService.ShowErrorDialog("Email", "The email has no attachment to save.");
			return;
		}

		var extension = Path.GetExtension(attachment.Name);
		var fileName = string.Concat(GetFileName().Split(Path.GetInvalidFileNameChars())) + extension;
		var dialog = new VistaSaveFileDialog
		{
			Title = "Save",
			FileName = fileName,
			DefaultExt = extension,
			Filter = string.IsNullOrEmpty(extension) ? "All files (*.*)|*.*" : $"*{extension}|*{extension}|All files (*.*)|*.*",
		};
		if (dialog.ShowDialog() != true)
			return;

		try
		{
			var content = attachment.ContentStream;
			if (content.CanSeek)
				content.Position = 0;
			using (var file = File.Create(dialog.FileName))
				content.CopyTo(file);
		}
		catch (Exception e)
		{
			Log.VM.Error(e, "Saving the email attachment failed");
			_messageDialogService.ShowErrorDialog("Email", $"Saving the file failed: {e.Message}");
			return;
		}

		_mailService.RemoveFromMailQueue(_msg);
		RaiseCloseDialog();
	}
}
