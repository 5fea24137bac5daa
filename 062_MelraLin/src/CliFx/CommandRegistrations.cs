/*
 * Registers the command-line commands on a CliFx CommandLineApplicationBuilder through a single
 * fluent extension method. The method adds twelve static command descriptors in a fixed sequence
 * and hands the same builder back, so further builder calls can chain after it.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.App.Commands;

namespace CliFx;

/// <summary>
/// Manual registrations of CliFx commands.
/// </summary>
/// <remarks>
/// This file can currently NOT be generated via Source Generator.
/// </remarks>
[SuppressMessage("Formatting", "CA1205:Namespaces should declare visibility", Justification = "CliFx requires this namespace.")]
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "CliFx requires this method.")]
internal static class CommandRegistrations
{
    /// <summary>
    /// Each command class exposes a static Descriptor, and CliFx only knows about a command listed
    /// here. Returning the builder it was given, not a new one, is what keeps the call usable
    /// inside a fluent chain.
    /// </summary>
    [SuppressMessage("Roslynator", "RCS1163:Unused parameter", Justification = "Needed for being usable with fluent syntax.")]
    internal static CommandLineApplicationBuilder AddCommandsFromThisAssembly(this CommandLineApplicationBuilder builder)
    {
        builder.AddCommand(StartAppCommand.Descriptor);
        builder.AddCommand(AdjustForcePlateRotationCommand.Descriptor);
        builder.AddCommand(ConvertTakeToRawDataCommand.Descriptor);
        builder.AddCommand(ExportAllTakesCommand.Descriptor);
        builder.AddCommand(ExportDiffTakesCommand.Descriptor);
        builder.AddCommand(ImportTakeFilesCommand.Descriptor);
        builder.AddCommand(ImportDatabaseFileCommand.Descriptor);
        builder.AddCommand(ImportTakesCommand.Descriptor);
        builder.AddCommand(ImportUsersFromCsvCommand.Descriptor);
        builder.AddCommand(ImportVideosCommand.Descriptor);
        builder.AddCommand(InstallLicenseCommand.Descriptor);
        builder.AddCommand(MoveDatabaseCommand.Descriptor);
        return builder;
    }
}
