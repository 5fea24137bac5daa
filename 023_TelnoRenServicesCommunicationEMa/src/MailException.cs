/*
 * Exception carrying a MailError code. The second constructor keeps the cause as InnerException
 * and passes a null message, so Message falls back to the default exception text.
 */
using MelraLin.Utils.Extensions;
using System;
using System.Linq.Expressions;

namespace TelnoRen.Services.Communication.EMail
{
    public class MailException : Exception
    {
        public MailException(MailError error)
        {
            Error = error;
            this.AddVar(() => Error);
        }

        public MailException(MailError error, Exception exception) : base(null, exception)
        {
            Error = error;
            this.AddVar(() => Error);
        }

        public MailError Error { get; set; }
    }
}
