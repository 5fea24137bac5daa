/*
 * Rewrites the force plate rotation inside take files, which are handled as zip archives. Each
 * input is extracted into a fresh temporary folder. Every top-level file there matching
 * *forceplate*.pbuf is rewritten with the new angle, and the folder is zipped into a file of the
 * same name in the output directory. The Rotation text is parsed again for each force plate file,
 * so a relative offset applies to that file's own stored angle. A failure on one take is reported
 * and the loop moves on to the next.
 */
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;
using MelraLin.Utils.IO;
using MotionCatalyst.Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace MelraLin.App.Commands;

[Command("adjust-forceplate-rotation", Description = "Modify force plate rotation in take files")]
public sealed partial class AdjustForcePlateRotationCommand : ICommand
{
    [CommandOption("input", 'i', Description = "Paths to .take files to process")]
    public required FileInfo[] InputFiles { get; set; }

    [CommandOption("output-dir", 'o', Description = "Output directory for modified take files")]
    public required DirectoryInfo OutputDir { get; set; }

    [CommandOption("rotation", 'r', Description =
        "Rotation adjustment. Use =<angle> for an absolute value or +<angle> / -<angle> for a relative offset (in degrees).")]
    public required string Rotation { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        // Created up front so every output path combined below has an existing parent folder.
        OutputDir.Create();
        foreach (var takeFile in InputFiles)
        {
            try
            {
                await console.Output.WriteLineAsync($"Processing {takeFile.Name}...");
                var outputFile = new FileInfo(Path.Combine(OutputDir.FullName, takeFile.Name));

                // Disposed at the end of each try block, so each take gets its own randomly named
                // folder.
                using var tempDir = new TemporaryDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), true, true);
                UnpackTakeFile(takeFile, tempDir.Directory);
                ProcessForcePlateData(tempDir.Directory);
                RepackTakeFile(tempDir.Directory, outputFile);
                
                await console.Output.WriteLineAsync($"Created {outputFile.FullName}");
            }
            catch (Exception ex)
            {

                // Errors are reported per file without rethrowing, so later inputs are still
                // processed.
                await console.Error.WriteLineAsync($"Error processing {takeFile.Name}: {ex.Message}");
            }
        }
    }

    private static void UnpackTakeFile(FileInfo takeFile, DirectoryInfo tempDir)
    {
        if (!takeFile.Exists)
            throw new FileNotFoundException("Take file not found", takeFile.FullName);

        ZipFile.ExtractToDirectory(takeFile.FullName, tempDir.FullName, true);
    }

    private void ProcessForcePlateData(DirectoryInfo tempDir)
    {
        var forceFiles = tempDir.GetFiles("*forceplate*.pbuf");
        foreach (var forceFile in forceFiles)
        {
            ModifyForcePlateFile(forceFile);
        }
    }

    private void ModifyForcePlateFile(FileInfo pbufFile)
    {
        var serializer = new ForcePlateDataSerializer();
        var data = serializer.LoadDataFromFile(pbufFile.FullName, out int _);

        int newRotation;
        // A leading sign selects a relative offset, and int.TryParse accepts the sign, so "+20"
        // parses as 20 and "-30" as -30.
        if (Rotation.StartsWith('+') || Rotation.StartsWith('-'))
        {
            // Relative offset: "+5", "-10", etc.
            var currentDegrees = (int)Math.Round(data.RotationCcw.Degrees);
            if (!int.TryParse(Rotation, out int offset))
                throw new CommandException("Invalid relative rotation value.");

            // Apply and wrap into 0-359 range.
            newRotation = (currentDegrees + offset) % 360;
            if (newRotation < 0)
                newRotation += 360;
        }
        else
        {
            // Absolute value: "=10" or "10".
            var absStr = Rotation.StartsWith('=') ? Rotation.AsSpan(1) : Rotation.AsSpan();
            if (!int.TryParse(absStr, out newRotation))
                throw new CommandException("Invalid absolute rotation value.");

            // Absolute values are not wrapped, so "=360" or "=-5" is rejected here instead of
            // being normalised.
            if (newRotation < 0 || newRotation >= 360)
                throw new CommandException("Absolute rotation must be between 0 and 359 degrees.");
        }

        // Only the rotation changes: version, plate type and all frames are copied into a new
        // ForceData, which overwrites the .pbuf in the temporary folder before repacking.
        var newData = new ForceData(
            data.Version,
            data.ForcePlateType,
            newRotation.Degrees(),
            data.GetFrames().ToList());

        serializer.SaveDataToDisk(newData, pbufFile.FullName);
    }

    private static void RepackTakeFile(DirectoryInfo tempDir, FileInfo outputFile)
    {
        
        // ZipFile.CreateFromDirectory throws if the destination exists, so an earlier output with
        // the same name is removed first.
        if (outputFile.Exists)
            outputFile.Delete();

        ZipFile.CreateFromDirectory(tempDir.FullName, outputFile.FullName);
    }
}
