/*
 * Builds a spreadsheet report covering every take in the stack. Each run cancels any earlier one,
 * names a timestamped .xlsx file in the user's Documents folder, and loads each take, reusing the
 * one already in viewport A's playback when the IDs match. It then produces per-take data from the
 * data boxes and that take's analysis, writes the report, and starts the file. A single
 * CancellationTokenSource field is shared by the generation path and CancelGeneration, and each
 * run replaces it.
 */
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Report;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using System.Reactive;
using System.Windows.Input;
using System.IO;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class DataDumpViewVM(
    IWorkModel workModel,
    AnalysisPlaybackModel analysisPlaybackModel,
    IPlaybackModel playbackModel,
    IDataBoxesVM dataBoxesVM,
    IStackVM stackVM,
    IMessageDialogService messageDialogService) : ReactiveObject, IDataDumpViewVM
{
    private readonly AnalysisPlaybackModel _analysisPlaybackModel = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
    private readonly IPlaybackModel _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
    private readonly IWorkModel _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));

    private ReactiveCommand<Unit, Unit>? _cancelGenerationCommand;

    private CancellationTokenSource? _cancellationSource;

    private ReactiveCommand<Unit, Unit>? _createReportForStackCommand;

    private readonly IDataBoxesVM _dataBoxesVM = dataBoxesVM ?? throw new ArgumentNullException(nameof(dataBoxesVM));

    private readonly IStackVM _stackVM = stackVM ?? throw new ArgumentNullException(nameof(stackVM));

    private readonly IMessageDialogService _messageDialogService = messageDialogService;

    public ICommand CancelGenerationCommand => _cancelGenerationCommand ??= ReactiveCommand.Create(CancelGeneration);

    /// <summary>
    /// A failure escaping report creation shows an error dialog and is rethrown, so the command's
    /// own error handling still sees it.
    /// </summary>
    public ICommand CreateReportForStackCommand => _createReportForStackCommand ??= ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            await CreateReportForStackAsync().ConfigureAwait(true);
        }
        catch (Exception)
        {
            _messageDialogService.ShowErrorDialog("Creating report failed", "Creating report failed failed due to an unknown error.");
            throw;
        }
    });

    private void CancelGeneration()
    {
        _cancellationSource?.Cancel();
    }

    private async Task CreateReportForStackAsync()
    {
        // Cancels an earlier run before replacing the source; that run stops at its next
        // cancellation check.
        if (_cancellationSource != null)
        {
            await _cancellationSource.CancelAsync();
        }

        _cancellationSource = new CancellationTokenSource();

        var folder = Environment.SpecialFolder.MyDocuments;

        // The local-time stamp in yyyyMMddTHHmmss form gives reports created in different seconds
        // distinct names.
        var filename = $"{TelnoRen.Installation.Info.ProductInformation.ProductName} Data Report {DateTime.Now.ToString("yyyyMMddTHHmmss")}.xlsx";

        var file = new FileInfo(Path.Combine(Environment.GetFolderPath(folder), filename));

        // The takes are copied to a list before any await, so later changes to the stack do not
        // affect this run.
        var takeVms = _stackVM.Takes.ToList();

        await CreateReportAsync(file, takeVms);
    }

    private async Task CreateReportAsync(FileInfo file, IList<IStackTakeVM> takeVms)
    {
        var cancelToken = _cancellationSource!.Token;

        var takeIds = takeVms.Select(t => t.TakeID).ToList();

        try
        {
            var collectDataTasks = new List<TakeReportData>();

            var index = 0;

            foreach (var takeId in takeIds)
            {
                // Cancellation is checked before each take is opened, so a cancel takes effect
                // between takes; the resulting exception reaches the catch below.
                _cancellationSource!.Token.ThrowIfCancellationRequested();

                var take = await OpenTakeAsync(takeId);

                // Looks up the student by take ID; if IDs repeat, the first matching take supplies
                // the name.
                var studentName = takeVms.First(t => t.TakeID == takeId).StudentName;

                var data = TakeReportDataGenerator.Generate(
                    index++,
                    _dataBoxesVM,
                    take,
                    _analysisPlaybackModel!.GetOrCreateAnalysis(take),
                    studentName);

                collectDataTasks.Add(data);
            }

            _cancellationSource!.Token.ThrowIfCancellationRequested();

            await TakeReportGenerator.CreateReportAsync(collectDataTasks, file, cancelToken).ConfigureAwait(true);

            // Reached only after the report has been written, so an aborted or failed run starts
            // no file.
            ProcessExtensions.Start(file.FullName, "");
        }
        catch (Exception e)
        {
            MotionCatalyst.Logging.Log.VM.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Returns the take already loaded in viewport A's playback when its ID matches; otherwise it
    /// opens the take through the work model into viewport A.
    /// </summary>
    private Task<ITakeWithData> OpenTakeAsync(int takeId)
    {
        var entryA = _playbackModel!.ActivePlaybackTakeA.Value;

        if (entryA?.Take?.Id == takeId)
        {
            return Task.FromResult(entryA.Take);
        }

        return _workModel.OpenTakeAsync(ViewPort.A, takeId);
    }
}
