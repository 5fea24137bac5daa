/*
 * Starts the desktop application. Process-wide switches come first: the headless environment
 * variable and software rendering. Localization is set up next. Then the program-level Autofac
 * scope is built from HiveDir and TakeIds, and path migration and logging run before the
 * application paths are resolved. After that the method installs the unhandled-exception handler,
 * wraps the run in SafeApplication with the minidump directory and procdump location, and opens an
 * "application" child scope. StartupModel receives both scopes. The using declarations dispose in
 * reverse order when the method ends: scApp, then the application scope, safe, and the program
 * scope.
 */
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Media;
using MelraLin.WpfFramework.Localization;
using TelnoRen.ViewModel.Windows;
using Autofac;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.Utils.Extensions;
using MotionCatalyst;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;

namespace MelraLin.App.Commands;

[Command(Description = "Start the application")]
public partial class StartAppCommand : ICommand
{
    private const string ProcdumpExeRelativePath = @"dependencies\procdump.exe";

    [CommandOption("product", 'p', Description = "Select product to run as.")]
    public MotionCatalystLicense.LicenseProducts Product { get; set; } = MotionCatalystLicense.LicenseProducts.MotionCatalyst;
    [CommandOption("hiveDir", 'd', Description = "Isolate all data access to a hive directory")]
    public string? HiveDir { get; set; }

    [CommandOption("take-ids", 't', Description = "Define DB IDs of takes to play (used for testing)")]
    public int[]? TakeIds { get; set; }

    [CommandOption("take", Description = "Path to a .take file to import and open")]
    public string? TakeFilePath { get; set; }

    [CommandOption("qa-mode", Description = "Enable QA testing mode (software rendering for reliable screenshots)")]
    public bool QaMode { get; set; }

    [CommandOption("headless", Description = "Suppress startup error dialogs (log and exit instead). Also enabled by MC_HEADLESS=1 env var.")]
    public bool Headless { get; set; }

    [CommandOption("take-driven-file", Description = "Path to a .take file to use for take-driven hardware (enables fake force plate/pressure pad from take data)")]
    public string? TakeDrivenFile { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        if (Headless)
        {
            // Setting the variable makes the command-line flag and an externally set MC_HEADLESS
            // look the same to any code that reads the environment.
            Environment.SetEnvironmentVariable("MC_HEADLESS", "1");
        }

        if (QaMode)
        {
            // ProcessRenderMode applies to every WPF window in the process, so it is set before
            // startup creates any of them.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
        }

        LocalizationService.EnsureProviderConfigured();
        Loc.Initialize(LocalizationService.Instance);
        // Graph entry titles are resolved through the same localization instance that was just
        // configured.
        GraphEntryTitleHelper.StringResolver = key => LocalizationService.Instance.GetString(key);

        await using var programLifeTimeScope = ProgramConfiguration.Configure(HiveDir, TakeIds);
        // Migration runs before logging is initialized and before IApplicationPaths is resolved,
        // so both see the migrated locations.
        programLifeTimeScope.Resolve<ApplicationPathsMigrator>().MigrateIfNeeded();
        Log.Init(programLifeTimeScope.Resolve<LoggingService>(), true);
        var paths = programLifeTimeScope.Resolve<IApplicationPaths>();

        var procdumpExe = DependencyFileFinder.FindFile(ProcdumpExeRelativePath);

        // Install a central handler for unhandled exceptions, possibly able to recover them.
        ProcessUnhandledExceptionHandler.Instance.Install(
            MelraLin.Collect.BrisaVo.ZalreTro.TryHandleUnhandledException
        );

        // SafeApplication is created before the application scope and disposed after it, so it
        // covers the whole startup run.
        using var safe = new SafeApplication(paths.MinidumpsDir, procdumpExe);
        await using var appLifeTimeScope = programLifeTimeScope.BeginLifetimeScope(
            "application",
            builder =>
            {
                ApplicationConfiguration.Configure(builder);
                // A path that is empty or points to a missing file is not registered at all, so
                // anything resolving "ImportTakeFilePath" must cope with it being absent.
                if (!string.IsNullOrEmpty(TakeFilePath) && File.Exists(TakeFilePath))
                {
                    builder.RegisterInstance(TakeFilePath).Named<string>("ImportTakeFilePath");
                }
                // Same rule for the take-driven file: without a readable file, no
                // "TakeDrivenFilePath" registration exists.
                if (!string.IsNullOrEmpty(TakeDrivenFile) && File.Exists(TakeDrivenFile))
                {
                    builder.RegisterInstance(TakeDrivenFile).Named<string>("TakeDrivenFilePath");
                }
            });
        using var scApp = new StartupModel(safe, paths, appLifeTimeScope, Product);
        await scApp.StartAsync(appLifeTimeScope).ConfigureAwait(false);
    }

    /// <summary>
    /// Calls to this method are left out of builds that don't define the DEBUG symbol.
    /// </summary>
    [Conditional("DEBUG")]
    private static void EnableProfilerIfDebug()
    {
        ProfilingConfig.SetupProfilers();
    }
}
