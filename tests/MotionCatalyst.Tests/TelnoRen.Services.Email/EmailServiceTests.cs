/*
 * Checks EmailService's monospace HTML conversion, and that SendMail returns false when nothing
 * listens on the port.
 */
using System.Net;
using System.Net.Sockets;
using TelnoRen.Services.Email;
using Xunit;

namespace MotionCatalyst.Tests.Email
{
    public class EmailServiceTests
    {
        [Fact]
        public void Monospace_html_keeps_line_breaks_and_spaces()
        {
            var html = EmailService.GetHtmlMonoSpaceText("a  b\r\nc\nd");

            // Each space becomes &nbsp; and both CRLF and LF become <br>, all inside a Courier
            // font tag.
            Assert.Equal("<font face=\"Courier New, Courier, monospace\">\na&nbsp;&nbsp;b<br>c<br>d\n</font>", html);
        }

        [Fact]
        public void Sending_to_a_server_that_refuses_reports_failure()
        {
            // Opening and stopping a listener yields a port with nothing listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var sent = EmailService.SendMail("a@example.org", "b@example.org", "u", "p", "127.0.0.1", port, false, "s", "body");

            Assert.False(sent);
        }
    }
}
