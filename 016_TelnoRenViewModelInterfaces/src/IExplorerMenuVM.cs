using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Menu actions for the swing explorer; implementers own subscriptions and must release them in
/// Dispose.
/// </summary>
public interface IExplorerMenuVM : IDisposable
{
    ISwingExplorerVM SwingExplorerVM { get; }
    
    /// <summary>
    /// Opens the chosen take in the left viewport; OpenRightCommand does the same for the right
    /// one.
    /// </summary>
    ICommand OpenLeftCommand { get; }

    ICommand OpenRightCommand { get; }
    
    ICommand OpenCommand { get; }

    ICommand OpenSessionCommand { get; }
    
    /// <summary>
    /// Read-only view so that only the implementer adds or removes recent entries.
    /// </summary>
    ReadOnlyObservableCollection<IDelegatedMenuItem> RecentSwings { get; }
    
    bool RecentSwingsEnabled { get; }
    
    ICommand AddSwingsToListCommand { get; }
    
    ICommand AddSessionToListCommand { get; }
    
    ICommand ClearListCommand { get; }
    
    ICommand AddStudentToListCommand { get; }
    
    ICommand StartExportCommand { get; }
    
    ICommand DeleteRecordingCommand { get; }
    
    ICommand DeleteSessionCommand { get; }
    
    ICommand DeleteStudentCommand { get; }
    
    /// <summary>
    /// Bound next to DeleteStudentCommand so the UI can grey the entry out; keep it in step with
    /// the command's own can-execute.
    /// </summary>
    bool IsDeleteStudentEnabled { get; }
    
    ICommand DeleteGroupCommand { get; }
    
    /// <summary>
    /// Same pairing as IsDeleteStudentEnabled, but for DeleteGroupCommand.
    /// </summary>
    bool IsDeleteGroupEnabled { get; }
    
    /// <summary>
    /// Simple VM for importing video
    /// </summary>
    IImportVideoVM ImportVideoVM { get; }
    
    /// <summary>
    /// Export..
    /// </summary>
    ICommand ExportStudentsCommand { get; }
    
    /// <summary>
    /// Raw-data exports work on a single recording or session, unlike the take-file ZIP export
    /// below.
    /// </summary>
    ICommand ExportRecordingAsRawDataCommand { get; }
    
    ICommand ExportSessionAsRawDataCommand { get; }

    /// <summary>
    /// Create and return a IProcessingPleaseWaitVM PleaseWaitVm for exporting
    /// recordings. Export is not normal version of TakeFile but is instead a
    /// ZIP of all the associated Takefiles. 
    /// </summary>
    /// <param name="subFolder">If a subFolder is requested, saves out the files to a subfolder inside the destination folder.</param>
    IProcessingPleaseWaitVM ExportAllRecordingsAsTakeFiles(DirectoryInfo exportPath, bool subFolder);

    /// <summary>
    /// Imports the given files one at a time.
    /// </summary>
    /// <param name="importFilePaths">The swing files to import</param>
    /// <param name="student">The student to import to</param>
    IProcessingPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths, Student student);

    /// <summary>
    /// Import takes from some drive/device. Will look for swing files (takefiles) and then
    /// call StartNewImportSession
    /// </summary>
    IProcessingPleaseWaitVM StartNewImportSessionFromFolders(IEnumerable<DirectoryInfo> directoryInfo, Student student);

    /// <summary>
    /// Import takes from the given v1 database
    /// </summary>
    IProcessingPleaseWaitVM StartNewV1ImportSession(string databasePath);

    /// <summary>
    /// Import takes from the given JC database
    /// </summary>
    IProcessingPleaseWaitVM StartNewJCImportSession(string databasePath);
}
