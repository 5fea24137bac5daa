using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Services.Email
{
    public static class EmailService
    {
        public static bool SendMail(string from, string to, string username, string password, string smtpServerHost, int smtpServerPort,
            bool useSsl,
            string subject, string body, string htmlBody = null, IEnumerable<FileInfo> attachments = null)
        {
            try
            {
                using (var client = new SmtpClient(smtpServerHost, smtpServerPort))
                {
                    client.UseDefaultCredentials = false;
                    client.EnableSsl = useSsl;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    client.Credentials = new NetworkCredential(username, password);

                    var fromMail = new MailAddress(from, from);
                    var toMail = new MailAddress(to, to);

                    using (var message = new MailMessage(fromMail, toMail))
                    {
                        message.Subject = subject;
                        message.SubjectEncoding = Encoding.UTF8;

                        message.Body = body;
                        message.BodyEncoding = Encoding.UTF8;

                        AlternateView htmlView = null;

                        try
                        {
                            if (htmlBody != null)
                            {
                                htmlView = AlternateView.CreateAlternateViewFromString(htmlBody);
                                htmlView.ContentType = new ContentType("text/html") { CharSet = Encoding.UTF8.WebName };
                                message.AlternateViews.Add(htmlView);
                            }

                            if (attachments != null)
                            {
                                foreach (var attachmentFile in attachments)
                                {
                                    if ((attachmentFile != null) && File.Exists(attachmentFile.FullName))
                                    {
                                        var attachmentSheet = new Attachment(attachmentFile.FullName);
                                        message.Attachments.Add(attachmentSheet);
                                    }
                                }
                            }

                            client.Send(message);
                        }
                        finally
                        {
                            foreach (var attachmentSheet in message.Attachments)
                            {
                                attachmentSheet.Dispose();
                            }

                            htmlView?.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static string GetHtmlMonoSpaceText(string body)
        {
            return "<font face=\"Courier New, Courier, monospace\">\n"
                + body.ReplaceNewlines("<br>").Replace(" ", "&nbsp;")
                + "\n</font>";
        }
    }
}
