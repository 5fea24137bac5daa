using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;

namespace TelnoRen.Model.Interfaces.Services.Email.Providers;

/// <summary>
/// Defines the contract for sending email messages asynchronously via an email provider.
/// </summary>
/// <remarks>
/// This interface abstracts the email sending functionality, allowing different implementations
/// for various email services (SmtpClient, SendGrid, MailKit, etc.). Implementations should
/// handle provider-specific configuration and error handling.
/// </remarks>
public interface IEmailProvider : IDisposable
{
	/// <summary>
	/// Asynchronously sends an email message using the configured email provider.
	/// </summary>
	/// <param name="message">The <see cref="MailMessage"/> to send. Must not be null.</param>
	/// <param name="cancellationToken">Token to cancel the operation. Defaults to <see cref="CancellationToken.None"/>.</param>
	/// <returns>A task that represents the asynchronous send operation.</returns>
	/// <exception cref="OperationCanceledException">
	/// Thrown when the operation is cancelled via the <paramref name="cancellationToken"/>.
	/// </exception>
	/// <exception cref="SmtpException">
	/// Thrown when there are SMTP-related errors during email delivery (network issues, authentication failures, etc.).
	/// </exception>
	/// <exception cref="InvalidOperationException">
	/// Thrown when the email provider is not properly configured to send emails.
	/// </exception>
	/// <exception cref="ObjectDisposedException">
	/// Thrown when attempting to use a disposed email provider instance.
	/// </exception>
	/// <remarks>
	/// The method should throw an exception if the email fails to send after all
	/// configured retry attempts are exhausted.
	///
	/// Implementations should handle provider-specific error conditions and convert them
	/// to appropriate exceptions that callers can handle consistently.
	/// </remarks>
	Task SendEmailAsync([NotNull] MailMessage message, CancellationToken cancellationToken = default);
}
