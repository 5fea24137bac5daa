/*
 * Declares a disposable error-reporting contract: one call sends a message with its exception,
 * level, string tags and license, and another records a breadcrumb.
 */
using MelraLin.MotionCatalyst.DomainModel.ErrorReporting;
using TelnoRen.Licensing.Core;
using System;
using System.Collections.Generic;

namespace TelnoRen.Services.Logging
{
    public interface IErrorReporting : IDisposable
    {
        void SendMessage(string message, Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license);

        void AddBreadcrumb(string message, Exception exception, LogLevel logLevel);
    }
}
