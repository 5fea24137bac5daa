using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace MotionCatalyst.Logging.Serilog.Sinks;

/// <summary>
/// Configuration extension on Serilog's <see cref="LoggerSinkConfiguration"/>
/// builder. Wires <see cref="DailyRollingFileSink"/> into the standard
/// <c>WriteTo.DailyRollingFile(...)</c> fluent call.
/// </summary>
internal static class DailyRollingFileSinkExtensions
{
	/// <summary>
	/// Writes log events to a file with daily timestamps and size-based rolling.
	///
	/// <para>
	/// The file name is derived from <paramref name="path"/>: the basename and
	/// extension are extracted, and per-date / per-sequence backup names are
	/// minted from those by inserting a <c>.YYYYMMDD[.N]</c> segment before the
	/// extension. E.g. <c>Logs/app.txt</c> rolls to
	/// <c>Logs/app.20260519.txt</c> at rollover, or <c>Logs/app.20260519.1.txt</c>
	/// for the second backup of the day.
	/// </para>
	/// </summary>
	/// <param name="sinkConfiguration">The Serilog sink configuration to extend.</param>
	/// <param name="path">
	/// Path to the active log file. Backups are written alongside it using a
	/// derived <c>&lt;basename&gt;.YYYYMMDD[.N]&lt;ext&gt;</c> name. The directory
	/// portion of <paramref name="path"/> is also where retention enforcement
	/// looks for backups.
	/// </param>
	/// <param name="outputTemplate">
	/// The Serilog message template format. Required (no default) because the
	/// caller knows the right template variables for its consumer.
	/// </param>
	/// <param name="fileSizeLimitBytes">
	/// Maximum size of a log file in bytes before it's rolled. Default: 15 MB.
	/// </param>
	/// <param name="retainedFileCountLimit">
	/// Maximum number of backup files retained in the directory across all
	/// dates. Default: 14.
	/// </param>
	public static LoggerConfiguration DailyRollingFile(
		this LoggerSinkConfiguration sinkConfiguration,
		string path,
		string outputTemplate,
		long fileSizeLimitBytes = 15 * 1024 * 1024,
		int retainedFileCountLimit = 14)
	{
		// These checks run before any file name is derived, so a blank path or template fails at
		// configuration time rather than at the first write.
		ArgumentNullException.ThrowIfNull(sinkConfiguration);
		ArgumentException.ThrowIfNullOrWhiteSpace(path);
		ArgumentException.ThrowIfNullOrWhiteSpace(outputTemplate);

		// Only the file name is kept, so backups land in the active file's own directory. For
		// Logs/app.txt the prefix is "app" and the extension ".txt".
		var prefix = Path.GetFileNameWithoutExtension(path);
		// An empty extension is possible, in which case backups end in the date or sequence
		// number.
		var extension = Path.GetExtension(path);

		// The null format provider means the formatter uses its default culture when rendering
		// values.
		var formatter = new MessageTemplateTextFormatter(outputTemplate, null);
		var sink = new DailyRollingFileSink(
			path, prefix, extension, formatter,
			fileSizeLimitBytes, retainedFileCountLimit);

		// The sink is owned by the returned logger configuration from here on.
		return sinkConfiguration.Sink(sink);
	}
}
