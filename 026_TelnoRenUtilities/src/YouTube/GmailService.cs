/*
 * Sends an email through the Gmail API using stored app and user OAuth credentials. The
 * constructor keeps the credential sources. SendEmail builds an authorization flow and a user
 * credential from them, converts the MailMessage to MIME, and uploads it as a raw RFC 822 message
 * for the authenticated account. The result is reported as a bool and logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using MelraLin.Logging;
using MimeKit;

namespace TelnoRen.Utilities.YouTube;

public sealed class GmailService
{
	// Fields
	private readonly string _applicationName;
	private readonly IGoogleOAuthCredentialsApp _credentialsApp;
	private readonly IGoogleOAuthCredentialsUser _credentialsUser;

	// Constructors

	public GmailService(IGoogleOAuthCredentialsApp credentialsApp, IGoogleOAuthCredentialsUser credentialsUser, string applicationName)
	{
		_credentialsApp = credentialsApp ?? throw new ArgumentNullException(nameof(credentialsApp));
		_credentialsUser = credentialsUser ?? throw new ArgumentNullException(nameof(credentialsUser));
		_applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));

	} // CTOR

	// Static properties

	public static IEnumerable<string> NeededScopes
	{
		get { yield return Google.Apis.Gmail.v1.GmailService.Scope.GmailSend; }
	} // NeededScopes

	// Instance methods

	public async Task<bool> SendEmail(MailMessage mailMessage)
	{
		try
		{
			// Prepare Google Oauth Credentials
			var c = new ClientSecrets {
				ClientId = _credentialsApp.ClientID,
				ClientSecret = _credentialsApp.ClientSecret,
			};

			var initializer = new GoogleAuthorizationCodeFlow.Initializer {
				ClientSecrets = c,
				Scopes = NeededScopes,
			};

			var f = new GoogleAuthorizationCodeFlow(initializer);

			// Only the access and refresh tokens are copied; the user credentials' expiry is not
			// carried into the token.
			var t = new TokenResponse {
				AccessToken = _credentialsUser.AccessToken,
				RefreshToken = _credentialsUser.RefreshToken,
			};

			// "me" is the Gmail API alias for the authenticated account, and the same alias is
			// used as the upload's user id.
			var credential = new UserCredential(f, "me", t);

			using (var gService = new Google.Apis.Gmail.v1.GmailService(new BaseClientService.Initializer {
				HttpClientInitializer = credential,
				ApplicationName = _applicationName,
			})) {

				// Convert MailMessage to MimeMessage
				var mimeMessage = MimeMessage.CreateFromMailMessage(mailMessage);
				using (var memory = new MemoryStream()) {
					await mimeMessage.WriteToAsync(memory);

					// Prepare Gmail Message
					var gMessage = new Message();

					// The Message body stays empty because the whole MIME payload travels as the
					// media stream with content type message/rfc822.
					var uploadProgress = await new UsersResource.MessagesResource.SendMediaUpload(
						service: gService,
						body: gMessage,
						userId: "me",
						stream: memory,
						contentType: "message/rfc822"
					).UploadAsync();

					// Any status other than Completed counts as a failure and yields false.
					if (uploadProgress.Status != Google.Apis.Upload.UploadStatus.Completed) {
						Logger.Error($"GmailService.SendEmail(): Exception: {uploadProgress.Exception.Message}");
						return false;
					} else {
						Logger.Debug($"GmailService.SendEmail(): Status: {uploadProgress.Status}");
						Logger.Debug($"GmailService.SendEmail(): Bytes Sent: {uploadProgress.BytesSent}");
					}
				}

				Logger.Debug("GmailService.SendEmail(): Success!");
				return true;
			}

		} catch (Exception ex) {
			// Exceptions from authorization, MIME conversion or upload are all logged at debug
			// level and turned into false, so callers never see them.
			Logger.Debug(ex, $"GmailService.SendEmail(): Failed.");
			return false;
		}
	} // SendEmail()

	/// <summary>
	/// Turns standard Base64 of the UTF-8 bytes into the URL-safe form: '+' becomes '-', '/'
	/// becomes '_', and padding is dropped, so "a" gives "YQ==" and then "YQ".
	/// </summary>
	private string Base64UrlEncode(string input)
	{
		string output = Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
		output = output.Replace('+', '-');
		output = output.Replace('/', '_');
		output = output.Replace("=", "");
		return output;
	} // Base64UrlEncode(string input)

	// Static fields
	private static readonly ILog Logger = LogManager.GetLogger<GmailService>();

} // class : GmailService
