/*
 * Sends one message over SMTP with the caller's credentials, and turns plain text into a monospace
 * HTML fragment. SendMail reports success as a boolean instead of throwing. It sets up an
 * SmtpClient, adds an optional UTF-8 HTML alternate view and any attachment files that still
 * exist, sends, then disposes the views and attachments. Any exception, whether from a malformed
 * address, the connection or the send, comes back as false.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Services.Email;

public static class EmailService
{
    public static bool SendMail(string from, string to, string username, string password, string smtpServerHost, int smtpServerPort, bool useSsl, string subject, string body, string? htmlBody = null, IEnumerable<FileInfo>? attachments = null)
    {
        try
        {
            using SmtpClient          client = new(smtpServerHost, smtpServerPort);
            // The display name is set to the address itself, so recipients see the bare address.
            MailAddress               fromAddress    = new(from, from);
            MailAddress               toAddress      = new(to, to);
            using MailMessage         msg            = new(fromAddress, toAddress);
            AlternateView?            htmlView       = null;

            client.UseDefaultCredentials = false;
            client.EnableSsl             = useSsl;
            client.DeliveryMethod        = SmtpDeliveryMethod.Network;
            client.Credentials           = new NetworkCredential(username, password);

            msg.Subject               = subject;
            msg.SubjectEncoding       = Encoding.UTF8;
            msg.Body                  = body;
            msg.BodyEncoding          = Encoding.UTF8;

            try
            {
                if (htmlBody is not null)
                {
                    htmlView = AlternateView.CreateAlternateViewFromString(htmlBody);
                    htmlView.ContentType = new ContentType("text/html") { CharSet = Encoding.UTF8.WebName };
                    msg.AlternateViews.Add(htmlView);
                }

                if (attachments is not null)
                {
                    foreach (FileInfo fileInfo in attachments)
                    {
                        // Null entries and files missing at send time are skipped, so one stale
                        // path does not stop the send.
                        if (fileInfo is null || !File.Exists(fileInfo.FullName))
                        {
                            continue;
                        }

                        Attachment attachment = new(fileInfo.FullName);
                        msg.Attachments.Add(attachment);
                    }
                }

                client.Send(msg);
            }
            finally
            {
                // This runs even when Send throws, releasing the file handles that
                // Attachment(path) opened.
                foreach (Attachment attachment in msg.Attachments)
                {
                    attachment.Dispose();
                }

                htmlView?.Dispose();
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Newlines go through ReplaceNewlines with "&lt;br&gt;" and each space becomes &amp;nbsp;, so
    /// runs of spaces keep their width. For example, "a  b" becomes "a&amp;nbsp;&amp;nbsp;b" inside
    /// the font tag. The body is not HTML-encoded.
    /// </summary>
    public static string GetHtmlMonoSpaceText(string body)
    {
        return $"<font face=\"Courier New, Courier, monospace\">\n{body.ReplaceNewlines("<br>").Replace(" ", "&nbsp;")}\n</font>";
    }
}
