/*
 * Sends lesson, YouTube and test mails through MailClient to a LoopbackSmtpServer with manual
 * settings. The tests then check the recipients and message text, or the MailError carried by the
 * MailException thrown. Server refusals come from giving the server a MailFromReply, an
 * unreachable server from disposing one before sending, and cancellation from passing a token that
 * is already cancelled. HtmlPart decodes the HTML part so filled and unfilled placeholders can be
 * checked whatever the transfer encoding.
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
    /// The task-based mail client (TelnoRen.Services.Communication.EMail.MailClient): the lesson and YouTube mails are
    /// built from the embedded templates, sent over SMTP (here to a loopback server) and every failure comes back as
    /// a MailException with the classified MailError.
    /// </summary>
    public sealed class MailClientTests
    {
        public MailClientTests()
        {
            // Runs before every test, since xUnit builds a new instance for each; the Debug logger
            // writes into the temp folder.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, new DirectoryInfo(Path.GetTempPath()), new DirectoryInfo(Path.GetTempPath())));
        }

        /// <summary>
        /// The Manual provider takes host and port from SMTPAddress and Port, and SSL is off, so
        /// the client talks plain SMTP to the loopback server. Other test classes can reuse this
        /// because it is internal.
        /// </summary>
        internal static MailSettings ManualSettings(LoopbackSmtpServer server)
        {
            var settings = new MailSettings
            {
                MailProvider = MailProvider.Manual,
                Email = "coach@example.org",
                Username = "coach",
                SMTPAddress = server.Host,
                Port = server.Port,
                EnableSsl = false
            };
            // The password goes in through ChangeAndEncryptPassword; setting Password to null
            // afterwards is what makes the settings incomplete.
            settings.ChangeAndEncryptPassword("s3cret");
            return settings;
        }

        [Fact]
        public async Task Lesson_mail_fills_the_template_and_goes_out_with_copies_and_attachment()
        {
            using var server = new LoopbackSmtpServer();
            var video = new MemoryStream(new byte[] { 1, 2, 3 });

            // The arguments are facility, student name, address, copies, subject and a body that
            // itself contains placeholders.
            await MailClient.SendLessonMail(ManualSettings(server), "Golf Academy", "Sam", "sam@example.org", new[] { "parent@example.org" },
                "Your lesson", "Keep {golfername} at {facility}", new[] { new Attachment(video, "lesson.mp4") }, CancellationToken.None);

            // The To address comes first and the copy second, in the order the RCPT TO commands
            // reached the server.
            Assert.Equal(new[] { "sam@example.org", "parent@example.org" }, server.Recipients);
            var message = Assert.Single(server.Messages);
            Assert.Contains("Subject: Your lesson", message);
            Assert.Contains("lesson.mp4", message);
            var html = LoopbackSmtpServer.HtmlPart(message);
            Assert.Contains("Sam", html);
            // The body goes in after the student name and before the facility: its {golfername} stays, its {facility} is filled.
            Assert.Contains("Keep {golfername} at Golf Academy", html);
            Assert.DoesNotContain("{body}", html);
            Assert.DoesNotContain("{productname}", html);
            // The client owns the attachments once sent.
            Assert.False(video.CanRead);
        }

        [Fact]
        public async Task YouTube_mail_carries_the_link_and_description()
        {
            using var server = new LoopbackSmtpServer();

            await MailClient.SendYouTubeMail(ManualSettings(server), "Golf Academy", "Sam", "Driver work", "sam@example.org",
                new Uri("https://video.example/watch?v=abc"), CancellationToken.None);

            var message = Assert.Single(server.Messages);
            // The client builds this subject, not the caller; the test only requires it to contain
            // " Lesson".
            Assert.Contains(" Lesson", message.Split("\r\n").Single(l => l.StartsWith("Subject: ")));
            var html = LoopbackSmtpServer.HtmlPart(message);
            Assert.Contains("https://video.example/watch?v=abc", html);
            Assert.Contains("Driver work", html);
            // The link placeholder was replaced by the Uri passed in.
            Assert.DoesNotContain("{youtubelink}", html);
        }

        [Fact]
        public async Task Incomplete_settings_are_refused_before_anything_is_sent()
        {
            using var server = new LoopbackSmtpServer();
            var settings = ManualSettings(server);
            // With the password gone, the client refuses the settings before it connects, so the
            // server records no message.
            settings.Password = null;

            var ex = await Assert.ThrowsAsync<MailException>(() =>
                MailClient.SendTestMail(settings, "sam@example.org", "Test", "Hello", CancellationToken.None));

            Assert.Equal(MailError.MailSettingsIncomplete, ex.Error);
            Assert.Empty(server.Messages);
        }

        /// <summary>
        /// Each status code that the server returns to MAIL FROM maps to one MailError, and the
        /// SmtpException stays as the inner exception.
        /// </summary>
        [Theory]
        [InlineData("530 5.7.3 Authentication required", MailError.AuthenticationFailed)]
        [InlineData("552 5.5.2 Message size exceeds limit", MailError.AttachmentToBig)]
        [InlineData("421 4.4.2 Connection dropped", MailError.ConnectionDroppedDuringTransmission)]
        [InlineData("451 4.4.7 Delivery time expired", MailError.MessageTimedOut)]
        public async Task A_server_refusal_is_classified_by_its_status_code(string reply, MailError expected)
        {
            // Only MAIL FROM gets the refusal; every other command still gets 250.
            using var server = new LoopbackSmtpServer(mailFromReply: reply);

            var ex = await Assert.ThrowsAsync<MailException>(() =>
                MailClient.SendTestMail(ManualSettings(server), "sam@example.org", "Test", "Hello", CancellationToken.None));

            Assert.Equal(expected, ex.Error);
            Assert.IsType<SmtpException>(ex.InnerException);
        }

        [Fact]
        public async Task No_server_at_the_configured_address_counts_as_incorrect_settings()
        {
            // The settings are taken while the server is alive so they carry its port. Disposing
            // the server leaves that port with no listener, so the connection is refused.
            MailSettings settings;
            // Nobody listens on the port any more.
            using (var closed = new LoopbackSmtpServer()) settings = ManualSettings(closed);

            var ex = await Assert.ThrowsAsync<MailException>(() =>
                MailClient.SendTestMail(settings, "sam@example.org", "Test", "Hello", CancellationToken.None));

            // A refused connection counts as wrong settings rather than as a server error.
            Assert.Equal(MailError.IncorrectSettings, ex.Error);
        }

        [Fact]
        public async Task A_cancelled_send_comes_back_as_a_mail_error_not_as_cancellation()
        {
            using var server = new LoopbackSmtpServer();

            // The token is already cancelled when the call starts, so nothing reaches the server.
            var ex = await Assert.ThrowsAsync<MailException>(() =>
                MailClient.SendTestMail(ManualSettings(server), "sam@example.org", "Test", "Hello", new CancellationToken(true)));

            // Cancellation comes back as UnknownError, with the OperationCanceledException kept
            // inside.
            Assert.Equal(MailError.UnknownError, ex.Error);
            Assert.IsAssignableFrom<OperationCanceledException>(ex.InnerException);
            Assert.Empty(server.Messages);
        }
    }
}
