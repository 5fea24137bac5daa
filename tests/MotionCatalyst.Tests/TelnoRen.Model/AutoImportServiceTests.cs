using System.Collections.Concurrent;
using System.Reflection;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MotionCatalyst.Logging;
using TelnoRen.Model.Import.AutoImport;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// Auto-import of a dropped file: which files in the watched folder qualify (.take only, subfolders only when asked)
/// and what happens to a dropped file that is not a take (failure reported and recorded, nothing written to the
/// database, the file left where it is). The services the importer is handed are fakes that record any call.
/// </summary>
public sealed class AutoImportServiceTests : IDisposable
{
    static AutoImportServiceTests()
    {
        // The service logs through the Model logger, which the program sets up at start.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("ht2_autoimport_");
    private readonly List<string> _calls = new();
    private readonly AutoExportServiceTests.FakeHistory _history = new();

    public AutoImportServiceTests()
    {
        File.WriteAllText(Path.Combine(_root.FullName, "broken.take"), "this is not a take file");
        File.WriteAllText(Path.Combine(_root.FullName, "notes.txt"), "not a take");
        Directory.CreateDirectory(Path.Combine(_root.FullName, "sub"));
        File.WriteAllText(Path.Combine(_root.FullName, "sub", "other.take"), "also not a take file");
    }

    public void Dispose() => _root.Delete(recursive: true);

    private AutoImportService CreateService() => new(
        new AutoExportServiceTests.FakeSettings(),
        CallRecorder.Create<IUnitOfWork>(_calls),
        CallRecorder.Create<IFileDeleteHelper>(_calls),
        CallRecorder.Create<ITakeDataFilesService>(_calls),
        CallRecorder.Create<IFileStorageService>(_calls),
        _history);

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 2)]
    public void OnlyTakeFilesQualify_SubfoldersOnlyWhenIncluded(bool includeSubfolders, int expected)
    {
        using var service = CreateService();

        Assert.Equal(expected, service.GetTakeFileCount(_root.FullName, includeSubfolders));
        Assert.Equal(0, service.GetTakeFileCount(Path.Combine(_root.FullName, "missing"), includeSubfolders));
    }

    [Fact]
    public async Task DroppedFileThatIsNoTake_IsReportedAndRecordedAsFailedAndLeftInPlace()
    {
        var failed = new ConcurrentQueue<(string File, string Error)>();
        var succeeded = new ConcurrentQueue<string>();
        var firstFailure = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var service = CreateService();
        service.ImportFailed += (file, error) => { failed.Enqueue((file, error)); firstFailure.TrySetResult(); };
        service.ImportSucceeded += succeeded.Enqueue;

        service.ImportExistingFilesFrom(_root.FullName, includeSubfolders: false);
        await firstFailure.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // Dispose stops the service and waits for the imports still running.
        service.Dispose();

        var (file, error) = Assert.Single(failed);
        Assert.Equal("broken.take", file);
        Assert.StartsWith("Failed to load .take file", error);
        Assert.Empty(succeeded);
        var entry = Assert.Single(_history.Entries);
        Assert.Equal((AutoExportOperationType.ImportTake, "broken.take", false), (entry.Type, entry.FileName, entry.Success));
        Assert.Equal(error, entry.Error);
        Assert.True(File.Exists(Path.Combine(_root.FullName, "broken.take")));
        Assert.DoesNotContain(_calls, c => c.StartsWith(nameof(IUnitOfWork)) || c.StartsWith(nameof(IFileDeleteHelper)));
    }

    /// <summary>Fake for an interface the service is handed: records each call and returns the default value.</summary>
    public class CallRecorder : DispatchProxy
    {
        private List<string> _calls;
        private string _name;

        public static T Create<T>(List<string> calls) where T : class
        {
            var proxy = Create<T, CallRecorder>();
            var recorder = (CallRecorder)(object)proxy;
            recorder._calls = calls;
            recorder._name = typeof(T).Name;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (_calls) _calls.Add(_name + "." + targetMethod.Name);
            var type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
