/*
 * Value pairing a mail message with the client sending it and the local time the send was set up.
 */
using System;
using System.Net.Mail;

namespace TelnoRen.Model.Services.Email;

public struct MessageInformation
{
    public MessageInformation(MailMessage message, DateTime time, SmtpClient client)
    {
        Client = client;
        Message = message;
        Time = time;
    }

    public SmtpClient Client { get; }
    public MailMessage Message { get; }
    public DateTime Time { get; }
}
