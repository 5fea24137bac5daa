using Autofac;
using MelraLin.Win32;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.Model.Interfaces;
using MotionCatalyst.Logging;
using System;
using System.Reactive.Disposables;

namespace MelraLin.App;

/// <summary>Loads, or imports, take files into the application.
/// Accepts them from the startup parameters and from other instances.
/// </summary>
public sealed class TakeLoadService
{
    private readonly ITakeLoadModel _takeLoadModel;
    private readonly IMainMenuVM _mainMenuVM;

    public TakeLoadService(ITakeLoadModel takeLoadModel, IMainMenuVM mainMenuVM)
    {
        _takeLoadModel = takeLoadModel ?? throw new ArgumentNullException(nameof(takeLoadModel));
        _mainMenuVM = mainMenuVM ?? throw new ArgumentNullException(nameof(mainMenuVM));
    }

    /// <summary>Accepts take files from other instances of the application,
    /// until the returned object is disposed or the application exits.
    /// </summary>
    public IDisposable AcceptTakesFromOtherInstances(IInstanceCommunicationService instanceCommunication, IApplicationModel applicationModel)
    {
        ArgumentNullException.ThrowIfNull(instanceCommunication);
        ArgumentNullException.ThrowIfNull(applicationModel);

        // Closing sets a flag instead of relying only on unsubscribing, so takes that arrive
        // during exit or after disposal are logged and ignored, not loaded.
        var handoffs = new InstanceHandoffs(this);
        applicationModel.ApplicationExiting += handoffs.Close;
        instanceCommunication.TakeFileReceived += handoffs.OnTakeFileReceived;
        // The flag is closed before unsubscribing, so a take delivered while the handlers are
        // being removed is still ignored.
        return Disposable.Create(() => 
        { 
            handoffs.Close();
            instanceCommunication.TakeFileReceived -= handoffs.OnTakeFileReceived;
            applicationModel.ApplicationExiting -= handoffs.Close;
        });
    }

    /// <summary>
    /// Loads or imports a take file, then opens the session browser for its student.
    /// </summary>
    /// <param name="takeFilePath">Take file, or null to use the "ImportTakeFilePath" value registered in <paramref name="runAppScope"/>.</param>
    public void LoadOrImportTake(string? takeFilePath = null, ILifetimeScope? runAppScope = null)
    {
        try
        {
            // An explicit path wins. Otherwise the named scope registration is used, and with
            // neither, nothing is loaded.
            if (string.IsNullOrEmpty(takeFilePath) && runAppScope != null)
            {
                if (runAppScope.IsRegisteredWithName<string>("ImportTakeFilePath"))
                {
                    takeFilePath = runAppScope.ResolveNamed<string>("ImportTakeFilePath");
                }
                else
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(takeFilePath) == true)
            {
                return;
            }

            Log.App.Info($"Loading/importing take file: {takeFilePath}");
            _takeLoadModel.LoadOrImportTakeFileAsync(takeFilePath, (_, student) =>
                    {
                        // A take with no student passes a null Id.
                        _mainMenuVM.SelectUserAndChangeView(student?.Id, MenuViewEnum.OpenSessionBrowser);
                    });
        }
        catch (Exception ex)
        {
            // With no path, the log says "from startup" instead.
            Log.App.Error(ex, $"Failed to load or import take file: {takeFilePath ?? "from startup"}");
        }
    }

    private sealed class InstanceHandoffs
    {
        private readonly TakeLoadService _takeLoadService;
        /// <summary>
        /// Volatile so a Close from another thread is seen by the next received take.
        /// </summary>
        private volatile bool _closed;
        public InstanceHandoffs(TakeLoadService takeLoadService) => _takeLoadService = takeLoadService;
        public void Close() => _closed = true;
        public void OnTakeFileReceived(string takeFilePath)
        {
            if (_closed == true)
            {
                Log.App.Info($"Ignoring take file received from another instance, the application is closing: {takeFilePath}");
                return;
            }
            Log.App.Info($"Processing take file received from another instance: {takeFilePath}");
            _takeLoadService.LoadOrImportTake(takeFilePath: takeFilePath);
        }
    }
}
