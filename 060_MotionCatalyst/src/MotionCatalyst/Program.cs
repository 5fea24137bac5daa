using System.Reflection;
using CliFx;
using MotionCatalyst.Logging;
using MelraLin.App;
using MelraLin.App.Commands;
using MelraLin.Win32.Interop.Win32;
using TelnoRen.Utilities;

namespace MotionCatalyst;

/// <summary>
/// The Program class for overarching coordination of command execution and environment setup.
/// </summary>
public static class Program
{
	#region Fields

	private static IDisposable? _libsPath;

	#endregion

	/// <summary>
	/// Defines the entry point for the application.
	/// </summary>
	/// <param name="args">The args<see cref="string[]"/>.</param>
	/// <returns>A Task containing an int.</returns>
	[STAThread]
	public static async Task<int> Main(string[] args)
	{
		// Adds the executable's folder to the native DLL search path before any native library
		// loads; the returned handle is kept in a static field for the life of the process.
		_libsPath = Kernel32.AddDllDirectoriesSafe(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!);
		// Applied before any argument or file parsing so that culture-sensitive formatting follows
		// one culture from the start.
		CultureHacks.UseInvariantCultureIfThai();
		const string argsFilePath = "MotionCatalyst.args";

		// Check if we're being run from a .args file and attempt to extrapolate the real args
		if (args.Length == 0 && File.Exists(argsFilePath))
		{
			var argsFromFile = await File.ReadAllTextAsync(argsFilePath);
			// Splitting on whitespace means an argument containing spaces cannot be written in the
			// args file; an empty file yields no arguments.
			var splitArgsFromFile = argsFromFile.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			args = splitArgsFromFile;
		}

		// If single argument is an file path ending in ".take" we pre-pend args with --take
		if (args.Length == 1)
		{
			var filePath = args[0];
			// Only an existing file with a case-insensitive ".take" extension is rewritten; any
			// other single argument passes through unchanged.
			if (File.Exists(filePath) &&
				Path.GetExtension(filePath).Equals(".take", StringComparison.InvariantCultureIgnoreCase))
			{
				args = ["--take", filePath];
			}
		}

		// HACK: For some reason, we cannot have more than two switches with the 
		// MelraLin prefix (-d) as it will fail to parse all switches...
		args = [.. args.Select(arg => arg.StartsWith("/p", StringComparison.Ordinal)
			? arg.Replace("/p", "-p", StringComparison.Ordinal)
			: arg.StartsWith("/d", StringComparison.Ordinal)
				? arg.Replace("/d", "-d", StringComparison.Ordinal)
				: arg
				)];

		// Must run after the rewrites above, since it reads and may alter args by reference or end
		// the process.
		BrokerHandshakeContext.InitializeFromArgsOrExit(ref args);

		// Logging is set up before the command run so that startup failures below can be logged.
		Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));

		try
		{
			return await new CommandLineApplicationBuilder()
				.AddCommand(StartAppCommand.Descriptor)
				.AddCommand(AdjustForcePlateRotationCommand.Descriptor)
				.AddCommand(ConvertTakeToRawDataCommand.Descriptor)
				.AddCommand(ExportAllTakesCommand.Descriptor)
				.AddCommand(ExportDiffTakesCommand.Descriptor)
				.AddCommand(ImportDatabaseFileCommand.Descriptor)
				.AddCommand(ImportTakeFilesCommand.Descriptor)
				.AddCommand(ImportTakesCommand.Descriptor)
				.AddCommand(ImportUsersFromCsvCommand.Descriptor)
				.AddCommand(ImportVideosCommand.Descriptor)
				.AddCommand(MoveDatabaseCommand.Descriptor)
				.AddCommand(InstallLicenseCommand.Descriptor)
				.Build()
				.RunAsync(args);
		}
		catch (Exception ex)
		{
			Log.App.Error(ex, "Unhandled exception in startup.");
			// Any exception escaping the command run gives exit code -1 instead of an unhandled
			// crash.
			return -1;
		}
	}
}
