/*
 * Error reporting contract that is also disposable: send a message with its exception, level,
 * custom tags and license, or record a breadcrumb.
 */
using MelraLin.MotionCatalyst.DomainModel.ErrorReporting;
using TelnoRen.Licensing.Core;

namespace MotionCatalyst.Logging;

public interface IErrorReporting : IDisposable
{
	void SendMessage(string message, Exception exception, LogLevel logLevel,
		IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license);

	void AddBreadcrumb(string message, Exception exception, LogLevel logLevel);
}
