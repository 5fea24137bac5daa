/*
 * Assembles a plain-text diagnostic report with application, licensing, environment and memory
 * sections. Each section starts with a "### ... ###" heading and ends with a blank line.
 * GenerateSystemReport owns the StringBuilder and hands it to GenerateBriefReport, which calls the
 * section writers in a fixed order. If any of them throws, the exception is logged and the whole
 * result becomes null, so callers never get a partial report. GenerateHardwareReport is public and
 * separate: it is not part of the brief report and appends the hardware JSON to a builder the
 * caller supplies.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model;

public static class SystemReportGenerator
{
    public static string GenerateSystemReport(LicenseService licensingService, IUniqueMachineIDService uniqueMachineIDService, Interfaces.Platform.ISystemEnvironmentInfo systemEnvironmentInfo)
    {
        // Callers must handle a null return, which means that one of the sections threw.
        try
        {
            var stringBuilder = new StringBuilder();
            GenerateBriefReport(licensingService, stringBuilder, uniqueMachineIDService, systemEnvironmentInfo);

            return stringBuilder.ToString();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "failed");
            return null;
        }
    }

	private static void GenerateBriefReport(LicenseService licensingService, StringBuilder stringBuilder, IUniqueMachineIDService uniqueMachineIDService, Interfaces.Platform.ISystemEnvironmentInfo systemEnvironmentInfo)
	{
		// The machine ID service is required even when no license service is given, although only
		// the licensing section reads it.
		ArgumentNullException.ThrowIfNull(uniqueMachineIDService);
        ArgumentNullException.ThrowIfNull(stringBuilder);

        stringBuilder.AppendLine("### Application ###");
		GenerateApplicationReport(stringBuilder);
		stringBuilder.AppendLine("");
		stringBuilder.AppendLine("### Licensing ###");
		// A null license service still produces the section heading and a placeholder line, so the
		// report always contains all four headings.
		if (licensingService != null) {
			GenerateLicensingReport(licensingService, stringBuilder, uniqueMachineIDService);
		} else {
			stringBuilder.AppendLine("No licensing service available (null)");
		}
		stringBuilder.AppendLine("");
		stringBuilder.AppendLine("### Environment ###");
		
		GenerateEnvironmentReport(stringBuilder);
		
		stringBuilder.AppendLine("");
		stringBuilder.AppendLine("### Memory ###");
		GenerateMemoryReport(stringBuilder, systemEnvironmentInfo);
		stringBuilder.AppendLine("");
    }

    private static void GenerateEnvironmentReport(StringBuilder stringBuilder)
    {
	    ArgumentNullException.ThrowIfNull(stringBuilder);

	    var identity = WindowsIdentity.GetCurrent();

        // The date uses day-first order and a 24-hour clock; the "/" in the format becomes the
        // current culture's date separator.
        stringBuilder.AppendLine("Date:                 " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
        // TickCount is the number of milliseconds since the system started, held in a signed
        // 32-bit int and printed as a raw number; it wraps to negative after about 24.9 days.
        stringBuilder.AppendLine("System up time:       " + Environment.TickCount);

        var process = Process.GetCurrentProcess();

        try
        {
	        // StartTime and DateTime.Now are both local times, so the difference is the process's
	        // running time as a TimeSpan, printed like "01:02:03.4560000".
	        stringBuilder.AppendLine("App up time:          " + (DateTime.Now - process.StartTime));
	        
	        if (identity!=null)
	        {
		        stringBuilder.AppendLine("Windows user:         " + identity.Name);
	        }
	        
	        stringBuilder.AppendLine("OS:                   " + Environment.OSVersion + " (" + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + ")");
	        stringBuilder.AppendLine("Culture:              " + CultureInfo.CurrentCulture.EnglishName + "(" + CultureInfo.CurrentCulture.Name + ")");
	        stringBuilder.AppendLine("Region:               " + RegionInfo.CurrentRegion.EnglishName + "(" + RegionInfo.CurrentRegion.Name + ")");
	        // The entry assembly or its TargetFramework attribute may be absent; in that case the
	        // line ends right after the label.
	        stringBuilder.AppendLine("Framework:            " + Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Runtime.Versioning.TargetFrameworkAttribute>()?.FrameworkName);
	        stringBuilder.AppendLine("CLR version:          " + Environment.Version);
	        stringBuilder.AppendLine("Working directory:    " + Environment.CurrentDirectory);
        }
        finally
        {
	        // The finally block releases the process handle even when one of the lines above
	        // throws; the exception still reaches GenerateSystemReport, which turns it into a null
	        // report.
	        process?.Dispose();
        }
    }

    public static void GenerateHardwareReport(StringBuilder stringBuilder, Interfaces.Platform.ISystemEnvironmentInfo systemEnvironmentInfo)
    {
        ArgumentNullException.ThrowIfNull(stringBuilder);
        
        stringBuilder.Append(systemEnvironmentInfo.GenerateHardwareReportJson());
    }

    private static void GenerateMemoryReport(StringBuilder stringBuilder, Interfaces.Platform.ISystemEnvironmentInfo systemEnvironmentInfo)
    {
        ArgumentNullException.ThrowIfNull(stringBuilder);

        // Dividing by 1048576 (2^20) converts bytes to whole mebibytes and drops the remainder;
        // for example, 8,589,934,592 bytes becomes 8192.
        ulong totalPhysicalMemory = systemEnvironmentInfo.TotalPhysicalMemoryBytes / 1048576;
        ulong availablePhysicalMemory = systemEnvironmentInfo.AvailablePhysicalMemoryBytes / 1048576;

        stringBuilder.AppendLine("Total memory:         " + totalPhysicalMemory + "Mb");
        stringBuilder.AppendLine("Available memory:     " + availablePhysicalMemory + "Mb");
        // A separate Process instance is opened here and disposed as soon as its private memory
        // size has been read.
        using (var process = Process.GetCurrentProcess())
        {
            stringBuilder.AppendLine("Process (private):    " + (process.PrivateMemorySize64 / 1048576) + "Mb");
        }
    }

    private static void GenerateApplicationReport(StringBuilder stringBuilder)
	{
        ArgumentNullException.ThrowIfNull(stringBuilder);

        stringBuilder.AppendLine("Application:          " + ProductInformation.ProductName + " (" + (Environment.Is64BitProcess ? "x64" : "x86") + ")");
        stringBuilder.AppendLine("Version:              " + ProductInformation.FormattedVersion);
        stringBuilder.AppendLine("Database Version      " + MigrationManager.DatabaseVersion);
    }

    private static void GenerateLicensingReport(LicenseService licensingService, StringBuilder stringBuilder, IUniqueMachineIDService uniqueMachineIDService)
	{
        ArgumentNullException.ThrowIfNull(stringBuilder);

        if (licensingService!=null)
        {
			stringBuilder.AppendLine("Licensing owner:      " + licensingService.LicenseInformation.Owner);
            stringBuilder.AppendLine("Licensing type:       " + licensingService.LicenseInformation.Type);
            stringBuilder.AppendLine("Licensing key:        " + licensingService.LicenseInformation.LicenseKey);
        }
        else
        {
	        stringBuilder.AppendLine("Licensing owner:    Unknown (no license info)");
        }

        // Both the formatted and the raw machine identifier are written whatever the license state
        // is.
        stringBuilder.AppendLine("Licensing machine ID: " + uniqueMachineIDService.UniqueMachineIdentifier);
        stringBuilder.AppendLine("Licensing machine ID (raw): " + uniqueMachineIDService.UniqueMachineIdentifierRaw);

        if (licensingService!=null)
        {
	        stringBuilder.AppendLine("Licensing remote state: " + licensingService.RemoteVerificationState);
	        stringBuilder.AppendLine("Licensing remote check exists: " + (licensingService.RemoteCheckResponse != null ? "true" : "false"));
	        // The check time and verification code are printed only when a remote response exists;
	        // the "exists" line above records true or false in either case.
	        if (licensingService.RemoteCheckResponse != null)
	        {
		        stringBuilder.AppendLine("Licensing remote check time: " + licensingService.RemoteCheckResponse.UTCTime);
		        stringBuilder.AppendLine("Licensing remote check code: " + licensingService.RemoteCheckResponse.License.VerificationCode);
	        }
        }
    }
}
