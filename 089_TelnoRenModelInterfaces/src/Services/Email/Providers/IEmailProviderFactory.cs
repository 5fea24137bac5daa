using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using System.Diagnostics.CodeAnalysis;

namespace TelnoRen.Model.Interfaces.Services.Email.Providers;

/// <summary>
/// Factory interface for creating email provider instances.
/// </summary>
/// <remarks>
/// This interface abstracts the creation of different email provider implementations,
/// allowing the application to use various email services (SmtpClient, SendGrid, MailKit, etc.)
/// without coupling to specific implementations. The factory pattern enables dependency injection
/// and easier testing by hiding the instantiation logic.
/// </remarks>
public interface IEmailProviderFactory
{
	/// <summary>
	/// Creates an instance of the email provider specified in the configuration,
	/// using the settings from the configuration instance.
	/// </summary>
	/// <returns>An <see cref="IEmailProvider"/> instance based on the configuration.</returns>
	/// <exception cref="NotSupportedException">
	/// Thrown when the specified provider is not supported or not implemented.
	/// </exception>
	IEmailProvider CreateConfigured();

	/// <summary>
	/// Creates an instance of the specified email provider type using default settings.
	/// </summary>
	/// <param name="mailProvider">The type of email provider to create.</param>
	/// <returns>An <see cref="IEmailProvider"/> instance for the specified provider.</returns>
	/// <exception cref="NotSupportedException">
	/// Thrown when the specified provider type is not supported or not implemented.
	/// </exception>
	IEmailProvider Create(MailProvider mailProvider);

	/// <summary>
	/// Creates an instance of the email provider specified in the mail settings,
	/// using the provided settings for configuration.
	/// </summary>
	/// <param name="mailSettings">The mail settings containing provider type and authentication details.</param>
	/// <returns>An <see cref="IEmailProvider"/> instance configured with the specified settings.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown when <paramref name="mailSettings"/> is null.
	/// </exception>
	/// <exception cref="NotSupportedException">
	/// Thrown when the specified provider is not supported or not implemented.
	/// </exception>
	IEmailProvider Create(MailSettings mailSettings);
}
