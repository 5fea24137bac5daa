/*
 * Drives MailService only through its events: SendingMail hands over the configured SMTP client
 * just before sending, MailFailed reports an exception with a MailError, and
 * MailSettingsIncomplete fires when settings are missing. Each test stops or fails a send before
 * it reaches a server. xUnit builds a fresh instance for every test, so the constructor sets the
 * global Log to a debug logging service each time.
 */
using System.Net;
using TelnoRen.Common;
using TelnoRen.Communication;
using TelnoRen.Services.Logging;
using Xunit;
using MailSettings = TelnoRen.Model.ProgramSettings.Program.MailSettings;

namespace MotionCatalyst.Tests.Communication
{
    /// <summary>
    /// The older event-based mail service (TelnoRen.Communication.MailService): the provider decides the SMTP server and
    /// login, incomplete settings stop a send when someone listens, and addresses are checked by pattern.
    /// </summary>
    public sealed class CommunicationMailServiceTests
    {
        public CommunicationMailServiceTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, new DirectoryInfo(Path.GetTempPath()), new DirectoryInfo(Path.GetTempPath())));
        }

        private static MailSettings Settings(MailProvider provider)
        {
            var settings = new MailSettings { MailProvider = provider, Email = "coach@example.org" };
            // Setting the password through ChangeAndEncryptPassword makes the settings complete,
            // until a test clears it.
            settings.ChangeAndEncryptPassword("s3cret");
            return settings;
        }

        [Theory]
        [InlineData(MailProvider.Outlook, "smtp.live.com", "coach@example.org")]
        [InlineData(MailProvider.Gmail, "smtp.gmail.com", "coach@example.org")]
        [InlineData(MailProvider.Aol, "smtp.aol.com", "coach")]
        public void The_provider_picks_the_server_and_the_login(MailProvider provider, string host, string login)
        {
            var service = new MailService();
            string seenHost = null, seenLogin = null;
            // Stop in SendingMail, just before the send would go out to the provider.
            service.SendingMail += info =>
            {
                seenHost = info.Client.Host;
                // Credentials must be a NetworkCredential. For Aol the login is only the part
                // before the @, and for the other providers it is the full address.
                seenLogin = ((NetworkCredential)info.Client.Credentials).UserName;
                // Throwing here aborts the send. The service reports it through MailFailed as
                // MailError.UnknownError instead of letting it reach the caller.
                throw new InvalidOperationException("not sent");
            };
            MailError? error = null;
            service.MailFailed += (e, info, err) => error = err;

            service.SendMail(Settings(provider), "sam@example.org", null, "Lesson", "See you", null);

            Assert.Equal(host, seenHost);
            Assert.Equal(login, seenLogin);
            Assert.Equal(MailError.UnknownError, error);
        }

        [Fact]
        public void A_provider_without_a_server_fails_through_the_event()
        {
            var service = new MailService();
            var sending = false;
            service.SendingMail += _ => sending = true;
            Exception failure = null;
            service.MailFailed += (e, info, err) => failure = e;

            // Manual has no server. The ArgumentOutOfRangeException arrives through MailFailed,
            // not as a throw, and SendingMail is never raised.
            service.SendMail(Settings(MailProvider.Manual), "sam@example.org", null, "Lesson", "See you", null);

            Assert.IsType<ArgumentOutOfRangeException>(failure);
            Assert.False(sending);
        }

        [Fact]
        public void Incomplete_settings_stop_the_send_when_someone_listens()
        {
            var service = new MailService();
            var incomplete = false;
            service.MailSettingsIncomplete += () => incomplete = true;
            var sending = false;
            service.SendingMail += _ => sending = true;
            var settings = Settings(MailProvider.Gmail);
            // A null password makes the settings incomplete. Because a handler is attached, the
            // send stops before SendingMail.
            settings.Password = null;

            service.SendMail(settings, "sam@example.org", null, "Lesson", "See you", null);

            Assert.True(incomplete);
            Assert.False(sending);
        }

        [Theory]
        [InlineData("coach@example.org", true)]
        [InlineData("first.last@golf.co", true)]
        [InlineData("coach@example", false)]
        [InlineData("coach.example.org", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void Addresses_are_checked_by_pattern(string address, bool valid)
        {
            // An address needs an @ and a dotted domain. Empty text and null both give false
            // rather than throwing.
            Assert.Equal(valid, MailService.ValidateEmailAddress(address));
        }
    }
}
