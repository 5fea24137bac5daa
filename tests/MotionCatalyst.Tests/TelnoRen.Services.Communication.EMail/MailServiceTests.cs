/*
 * Exercises MailService's events SendingMail, MailFailed, MailSettingsIncomplete and
 * SendMailCompleted. SendingMail handlers get the MessageInformation before it sends and can
 * inspect or change its client. One handler throws so that nothing goes out to a real provider;
 * another redirects a Gmail client to a LoopbackSmtpServer so that a full send completes. The last
 * test turns the completion and failure events into a task and awaits it.
 */
using System.Net;
using System.Net.Mail;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Communication.EMail;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Communication.EMail
{
    /// <summary>
    /// The event-based mail service (TelnoRen.Services.Communication.EMail.MailService): the provider decides the SMTP
    /// server and login, and results arrive through the events.
    /// </summary>
    public sealed class MailServiceTests
    {
        public MailServiceTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, new DirectoryInfo(Path.GetTempPath()), new DirectoryInfo(Path.GetTempPath())));
        }

        /// <summary>
        /// Only the provider, address and password are set; the server and login come from the
        /// provider.
        /// </summary>
        private static MailSettings Settings(MailProvider provider)
        {
            var settings = new MailSettings { MailProvider = provider, Email = "coach@example.org" };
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
                // The login is read back from the NetworkCredential that the service set on the
                // client.
                seenLogin = ((NetworkCredential)info.Client.Credentials).UserName;
                // Throwing here keeps the send from reaching the provider; the exception comes
                // back through MailFailed.
                throw new InvalidOperationException("not sent");
            };
            MailError? error = null;
            service.MailFailed += (e, info, err) => error = err;

            service.SendMail(Settings(provider), "sam@example.org", null, "Lesson", "See you", Array.Empty<Attachment>());

            Assert.Equal(host, seenHost);
            Assert.Equal(login, seenLogin);
            // An exception thrown by a SendingMail handler is reported as UnknownError.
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

            // Manual settings without an SMTPAddress give the service no server. It reports
            // ArgumentOutOfRangeException through MailFailed before SendingMail is raised, and
            // still returns a non-null result.
            var result = service.SendMail(Settings(MailProvider.Manual), "sam@example.org", null, "Lesson", "See you", Array.Empty<Attachment>());

            Assert.IsType<ArgumentOutOfRangeException>(failure);
            Assert.False(sending);
            Assert.NotNull(result);
        }

        [Fact]
        public void Incomplete_settings_stop_the_send_when_someone_listens()
        {
            var service = new MailService();
            var incomplete = false;
            // With a handler on MailSettingsIncomplete, the missing password stops the send and
            // SendMail returns null.
            service.MailSettingsIncomplete += () => incomplete = true;
            var sending = false;
            service.SendingMail += _ => sending = true;
            var settings = Settings(MailProvider.Gmail);
            settings.Password = null;

            var result = service.SendMail(settings, "sam@example.org", null, "Lesson", "See you", Array.Empty<Attachment>());

            Assert.Null(result);
            Assert.True(incomplete);
            Assert.False(sending);
        }

        [Fact]
        public async Task A_finished_send_is_reported_and_its_attachments_released()
        {
            using var server = new LoopbackSmtpServer();
            var service = new MailService();
            // Point the provider's client at the loopback server before it sends.
            service.SendingMail += info =>
            {
                // Rewrites the provider's host, port and SSL setting just before sending, so the
                // Gmail settings reach the loopback server.
                info.Client.Host = server.Host;
                info.Client.Port = server.Port;
                info.Client.EnableSsl = false;
            };
            // RunContinuationsAsynchronously keeps the test's continuation off the thread that
            // raises the event.
            var done = new TaskCompletionSource<MessageInformation>(TaskCreationOptions.RunContinuationsAsynchronously);
            service.SendMailCompleted += info => done.TrySetResult(info);
            // A failure faults the task, so the await below rethrows the exception.
            service.MailFailed += (e, info, err) => done.TrySetException(e);
            var video = new MemoryStream(new byte[] { 1, 2, 3 });

            service.SendMail(Settings(MailProvider.Gmail), "sam@example.org", new[] { "parent@example.org" }, "Lesson", "See you",
                new[] { new Attachment(video, "lesson.mp4") });
            await done.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Equal(new[] { "sam@example.org", "parent@example.org" }, server.Recipients);
            Assert.Contains("lesson.mp4", Assert.Single(server.Messages));
            // Release is polled, not asserted at once. The test passes once the attachment stream
            // is closed and the client has left Clients, within five seconds.
            Assert.True(SpinWait.SpinUntil(() => !video.CanRead && service.Clients.Count == 0, TimeSpan.FromSeconds(5)));
        }
    }
}
