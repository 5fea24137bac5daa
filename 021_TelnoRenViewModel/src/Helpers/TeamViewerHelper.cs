/*
 * Locates, starts, detects and stops a bundled TeamViewer remote support program. The executable
 * is looked up beside the running application, then in the development build tree, then under the
 * installed application directory. Detection matches running processes by the extracted
 * TeamViewer.exe name and by window title, accepting both the current title and an older form. It
 * then confirms ownership through the ini file that sits beside the extracted executable in the
 * temp folder.
 */
using MelraLin.Win32;
using TelnoRen.Utilities.Processes;
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Helpers
{
    public sealed class TeamViewerHelper
    {
        private const string TeamViewerAppRelativePath = @"support\MelraLinAS_Support.exe";
        private const string TeamViewerExecutable = @"TeamViewer.exe";
        private const string TeamViewerMainWindowTitle = @"MelraLin AS - Remote Support";

        public const string RemoteSupportHowtoArticleUrl = @"https://support.example/hc/en-us/articles/200968108-How-to-Use-Remote-Support";

        private static readonly string TeamViewerAppFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TeamViewerAppRelativePath);
        /// <summary>
        /// Reached by climbing four directories up from the base directory into the build tree.
        /// </summary>
        private static readonly string TeamViewerAppDeveloperFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\..\build\installer\dependencies\runtime\" + TeamViewerAppRelativePath);
        private static readonly string ExtractedTeamViewerDir = Path.Combine(Path.GetTempPath(), @"TeamViewer\Version5");
        private static readonly string ExtractedTeamViewerAppFilePath = Path.Combine(ExtractedTeamViewerDir, @"TeamViewer.exe");

        private readonly string _installedApplicationDir;
        /// <summary>
        /// Derived from the current title by replacing " - " with a single space, so "A - B"
        /// becomes "A B".
        /// </summary>
        private readonly string _teamViewerOldMainWindowTitle = TeamViewerMainWindowTitle.Replace(" - ", " ");

        public TeamViewerHelper(string installedApplicationDir)
        {
            _installedApplicationDir = installedApplicationDir;
        }

        public bool DoesEmbeddedTeamViewerExist()
        {
            try
            {
                // Only FileNotFoundException is turned into false; other exceptions still
                // propagate.
                GetTeamViewerPath();
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        public ProcessRunningResult IsEmbeddedTeamViewerRunning()
        {
            var teamViewerFileInfo = new FileInfo(ExtractedTeamViewerAppFilePath);
            // The name comes from the extracted path, TeamViewer.exe, not from the name of the
            // launched support file.
            ProcessRunningResult result = ProcessUtils.IsProcessRunning(teamViewerFileInfo.Name, TeamViewerMainWindowTitle);

            if (!result.IsRunning)
            {
                // Falls back to the older title before reporting that nothing is running.
                result = ProcessUtils.IsProcessRunning(teamViewerFileInfo.Name, _teamViewerOldMainWindowTitle);
                if (!result.IsRunning)
                {
                    Log.VM.Debug("False 1");
                    return result;
                }
            }

            // find out if we are the owners of this process...
            string teamViewerIniPath = ExtractedTeamViewerAppFilePath.Replace(".exe", ".ini");
            // A process counts as ours only if the ini file has a line "ti=" followed by one of
            // the titles, compared case-insensitively; File.ReadAllLines throws if the ini file is
            // absent.
            bool isOwner = File.ReadAllLines(teamViewerIniPath).Any(line => string.Equals(line, "ti=" + TeamViewerMainWindowTitle, StringComparison.InvariantCultureIgnoreCase));
            if (!isOwner)
            {
                isOwner = File.ReadAllLines(teamViewerIniPath).Any(line => string.Equals(line, "ti=" + _teamViewerOldMainWindowTitle, StringComparison.InvariantCultureIgnoreCase));
            }

            if (!isOwner)
            {
                // A matching process that is not ours is reported as not running, with no process
                // attached.
                return new ProcessRunningResult(false);
            }
            return new ProcessRunningResult(true, result.Process);
        }

        public static bool AreOtherTeamViewerInstancesRunning()
        {
            var teamViewerFileInfo = new FileInfo(ExtractedTeamViewerAppFilePath);
            // Matches by process name only, ignoring title and ownership.
            return ProcessUtils.IsProcessRunning(teamViewerFileInfo.Name);
        }

        public static void KillAllTeamViewerInstances()
        {
            Process[] processStatus1 = ProcessUtils.GetRunningProcesses(TeamViewerExecutable);
            // Disposes the Process objects when the method returns, after all kills.
            using var group = new DisposableGroup(processStatus1);
            foreach (Process teamViewerProcess in processStatus1)
            {
                ProcessUtils.KillProcessById(teamViewerProcess.Id);
            }
        }

        public void StartEmbeddedTeamViewer()
        {
            string teamViewerAppFilePath = GetTeamViewerPath();

            // GetTeamViewerPath throws FileNotFoundException when no copy is found, so nothing is
            // started then.
            ProcessExtensions.Start(teamViewerAppFilePath, "");
        }

        private string GetTeamViewerPath()
        {
            string teamViewerAppFilePath = TeamViewerAppFilePath;
            if (!File.Exists(teamViewerAppFilePath))
            {
                if (File.Exists(TeamViewerAppDeveloperFilePath))
                {
                    teamViewerAppFilePath = TeamViewerAppDeveloperFilePath;
                }
                else
                {
                    // Last resort is the installed application directory given to the constructor;
                    // if that copy is absent too, the lookup throws.
                    string installedAppFilePath = Path.Combine(_installedApplicationDir, TeamViewerAppRelativePath);
                    if (File.Exists(installedAppFilePath))
                    {
                        teamViewerAppFilePath = installedAppFilePath;
                    }
                    else
                    {
                        throw new FileNotFoundException($"Neither '{teamViewerAppFilePath}' nor '{TeamViewerAppDeveloperFilePath}' exists, the embedded TeamViewer instance can not be found");
                    }
                }
            }
            return teamViewerAppFilePath;
        }
    }
}
