/*
 * Runs an SMTP responder on a loopback port the OS chooses. It serves one client at a time,
 * records each RCPT TO address and each DATA body, and answers everything else with success (MAIL
 * FROM gets MailFromReply). HtmlPart pulls the decoded HTML part out of a recorded message. The
 * listener starts in the constructor before the accept loop is launched, so Port is valid as soon
 * as construction returns. Dispose stops the listener, which makes the pending accept throw and
 * ends the loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MotionCatalyst.Tests.Communication.EMail
{
    /// <summary>
    /// A minimal SMTP server on the loopback interface: it accepts every command (or answers MAIL FROM with
    /// MailFromReply) and keeps the recipients and the DATA text of each message.
    /// </summary>
    internal sealed class LoopbackSmtpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; Port reads the chosen one back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task _loop;

        public LoopbackSmtpServer(string mailFromReply = "250 OK")
        {
            MailFromReply = mailFromReply;
            _listener.Start();
            // The loop runs on the thread pool so the constructor returns at once.
            _loop = Task.Run(AcceptLoop);
        }

        public string Host => IPAddress.Loopback.ToString();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string MailFromReply { get; }
        public List<string> Recipients { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();

        private async Task AcceptLoop()
        {
            try
            {
                while (true)
                {
                    // Sessions are served one after another, so a second connection waits until
                    // the current one ends; using closes each client after its session.
                    using var client = await _listener.AcceptTcpClientAsync();
                    await Serve(client);
                }
            }
            catch (Exception)
            {
                // Listener stopped.
            }
        }

        private async Task Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            // SMTP lines end in CRLF. AutoFlush sends each reply at once, so the client never
            // waits on a buffered response.
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            // The client expects the 220 greeting before it sends EHLO.
            await writer.WriteLineAsync("220 localhost ready");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                // The upper-cased copy is used only for matching; the recipient is cut from the
                // original line, so its case is kept.
                var command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                    await writer.WriteLineAsync("250 localhost");
                else if (command.StartsWith("MAIL FROM"))
                    await writer.WriteLineAsync(MailFromReply);
                else if (command.StartsWith("RCPT TO"))
                {
                    lock (Recipients) Recipients.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                    await writer.WriteLineAsync("250 OK");
                }
                else if (command == "DATA")
                {
                    await writer.WriteLineAsync("354 go ahead");
                    var data = new StringBuilder();
                    // Reads until the lone "." terminator or the end of the stream. A dot-stuffed
                    // line "..x" loses its first dot to become ".x", and each line gets its CRLF
                    // back.
                    while ((line = await reader.ReadLineAsync()) != null && line != ".")
                        data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    lock (Messages) Messages.Add(data.ToString());
                    await writer.WriteLineAsync("250 queued");
                }
                else if (command == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    return;
                }
                else
                    await writer.WriteLineAsync("250 OK");
            }
        }

        /// <summary>
        /// The decoded text of the message's text/html part (base64 or quoted-printable).
        /// </summary>
        public static string HtmlPart(string message)
        {
            // Splits on CRLF because Serve rejoined every DATA line with CRLF.
            var lines = message.Split("\r\n");
            int at = Array.FindIndex(lines, l => l.StartsWith("Content-Type: text/html", StringComparison.OrdinalIgnoreCase));
            // The part's header block starts after the nearest blank line above the content type
            // and ends at the blank line below it. That range may include the boundary line, which
            // does not matter because headers is only searched for the encoding name.
            int start = Array.FindLastIndex(lines, at, l => l.Length == 0) + 1;
            int bodyStart = Array.FindIndex(lines, at, l => l.Length == 0) + 1;
            var headers = string.Join("\n", lines[start..bodyStart]);
            // The body ends at the first line starting with "--", which is the next MIME boundary.
            var body = lines.Skip(bodyStart).TakeWhile(l => !l.StartsWith("--")).ToList();
            if (headers.Contains("base64", StringComparison.OrdinalIgnoreCase))
                return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(body)));
            if (!headers.Contains("quoted-printable", StringComparison.OrdinalIgnoreCase))
                return string.Join("\r\n", body);
            // Removes quoted-printable soft line breaks, which are "=" at the end of a line.
            var joined = string.Join("\r\n", body).Replace("=\r\n", "");
            var bytes = new List<byte>();
            for (int i = 0; i < joined.Length; i++)
            {
                // "=C3=A9" becomes the bytes C3 A9. An "=" with fewer than two characters after it
                // is kept literally.
                if (joined[i] == '=' && i + 2 < joined.Length)
                {
                    bytes.Add(Convert.ToByte(joined.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(joined[i].ToString()));
            }
            // Decoding all bytes together rebuilds multi-byte characters split across escapes:
            // "caf=C3=A9" gives "café".
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending AcceptTcpClientAsync throw, and the loop's
            // catch ends it.
            _listener.Stop();
            // Waits at most five seconds for the loop to finish.
            try { _loop.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
        }
    }
}
