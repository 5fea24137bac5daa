using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Humanizer;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu;

/// <summary>
/// Moves the database directory for the general settings page. The database cannot be moved while
/// the program has it open, so after the user has picked the destination and confirmed, this starts
/// the program's own "move-database" command (which moves the files and points the registry redirect
/// at the new place) and asks the application to exit; the command is started only once the exit
/// goes ahead.
/// </summary>
public sealed class MoveDatabaseService
{
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly IApplicationModel _applicationModel;
    private readonly IApplicationPaths _applicationPaths;
    private readonly IDialogsVM _dialogsVM;

    public MoveDatabaseService(
        IPleaseWaitModel pleaseWaitModel,
        IApplicationModel applicationModel,
        IApplicationPaths applicationPaths,
        IDialogsVM dialogsVM)
    {
        _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
        _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
    }

    /// <summary>
    /// Asks for the folder to move the database into (the database keeps its folder name inside
    /// it), checks that the destination drive has room for it (the cached size of the database
    /// directory; a move on the same drive needs none) and that it is not the current place, asks
    /// for confirmation and then hands over to the move-database command. Returns without a change
    /// when the user cancels or a check fails (the user is told why).
    /// </summary>
    public async Task MoveDatabaseAsync(DirectorySizeCache databaseDirSizeCache)
    {
        ArgumentNullException.ThrowIfNull(databaseDirSizeCache);

        var sourceDir = _applicationPaths.DatabaseDir;

        var browseResult = await _dialogsVM.ShowBrowseDirectoryDialogAsync();
        if (browseResult?.Directory == null)
            return;

        var destinationDir = new DirectoryInfo(Path.Combine(browseResult.Directory.FullName, sourceDir.Name));

        if (destinationDir.IsSameDirectoryPath(sourceDir) || browseResult.Directory.IsSameDirectoryPath(sourceDir))
        {
            _dialogsVM.ShowUserChoiceDialog("Move database",
                $"The database is already in {sourceDir.FullName}. Nothing to move.", MessageBoxButton.OK);
            return;
        }

        if (destinationDir.FullName.StartsWith(sourceDir.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase))
        {
            _dialogsVM.ShowUserChoiceDialog("Move database",
                "The database cannot be moved into a folder inside itself.", MessageBoxButton.OK);
            return;
        }

        var sizeTask = databaseDirSizeCache.GetSizeAsync();
        _pleaseWaitModel.Add("Move database", "Calculating the size of the database...", sizeTask, new Progress<double>());
        var databaseSize = await sizeTask;

        var destinationDrive = browseResult.Directory.GetDrive();
        var sameDrive = string.Equals(destinationDrive.Name, sourceDir.GetDrive().Name, StringComparison.OrdinalIgnoreCase);
        if (!sameDrive && destinationDrive.AvailableFreeSpace < databaseSize)
        {
            _dialogsVM.ShowUserChoiceDialog("Move database",
                $"There is not enough free space on {destinationDrive.Name}: the database needs {databaseSize.Bytes().Humanize("0.##")}, " +
                $"{destinationDrive.AvailableFreeSpace.Bytes().Humanize("0.##")} is free.",
                MessageBoxButton.OK);
            return;
        }

        var answer = _dialogsVM.ShowUserChoiceDialog("Move database",
            $"{ProductInformation.ProductName} will close to move the database" +
            $"{Environment.NewLine}from {sourceDir.FullName}{Environment.NewLine}to {destinationDir.FullName}." +
            $"{Environment.NewLine}{Environment.NewLine}Continue?",
            MessageBoxButton.OKCancel);
        if (answer != MessageBoxResult.OK)
            return;

        Log.VM.Info($"Moving database from {sourceDir.FullName} to {destinationDir.FullName}; requesting exit.");
        _applicationModel.RequestExit(this, () => StartMoveDatabaseCommand(destinationDir));
    }

    /// <summary>
    /// Starts this program again with the move-database command; the program is named as the one to
    /// start once the move is done.
    /// </summary>
    private static void StartMoveDatabaseCommand(DirectoryInfo destinationDir)
    {
        var programPath = Environment.ProcessPath
                          ?? throw new InvalidOperationException("The path of the running program is unknown.");

        var startInfo = new ProcessStartInfo(programPath) { UseShellExecute = false };
        startInfo.ArgumentList.Add("move-database");
        startInfo.ArgumentList.Add("--dir");
        startInfo.ArgumentList.Add(destinationDir.FullName);
        startInfo.ArgumentList.Add("--postrun-path");
        startInfo.ArgumentList.Add(programPath);
        startInfo.ArgumentList.Add("--postrun-name");
        startInfo.ArgumentList.Add(ProductInformation.ProductName);

        startInfo.StartSafe();
    }
}
