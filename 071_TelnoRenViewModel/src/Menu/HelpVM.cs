using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MelraLin.Win32;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Logging;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using LicenseProducts = TelnoRen.Licensing.Core.VelsaNoLicense.LicenseProducts;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;

namespace TelnoRen.ViewModel.Menu;

public sealed class HelpVM : ReactiveObject, IHelpVM, IDisposable
{
    /// <summary>
    /// Holds the product and command-exception subscriptions so that Dispose can release them in
    /// one call.
    /// </summary>
    private readonly DisposableGroup cds = [];
    private readonly DateTimeFormatInfo _dateFormatInfo = new();
    /// <summary>
    /// Latest product seen by OnProductChanged. Until the first emission it keeps the enum's
    /// default value, so OpenLearningCenter opens the second page.
    /// </summary>
    private LicenseProducts _activeProduct;
    private ICommand _openHelpCenterCommand;
    private ICommand _openLearningCenterCommand;
    private readonly ObservableAsPropertyHelper<bool> _isLearningCenterVisible;
    private readonly string _installedApplicationDir;
    private readonly ReactiveCommand<Window, Unit> _remoteSupportCommand;
    private bool _isDisposed;
    private readonly IMessageDialogService _messageDialogService;

    public HelpVM(ILicensedProductModel productModel, IApplicationPaths applicationPaths, ISportActivityModel sportActivityModel, IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        // Any exception thrown by RemoteSupport is caught by the command and surfaces on
        // ThrownExceptions instead of reaching the caller.
        _remoteSupportCommand = ReactiveCommand.Create<Window>(window =>
        {
            RemoteSupport(window);
        });
        // Observing ThrownExceptions keeps ReactiveUI from passing command failures to its default
        // exception handler. Here they are only logged.
        cds.Add(_remoteSupportCommand.ThrownExceptions.Subscribe(e =>
        {
            Log.VM.Error(e, "Exception when starting TeamViewer");
        }));

        // Keeps _activeProduct current, so OpenLearningCenter reads the latest product without
        // subscribing itself.
        cds.Add(productModel.Product.Subscribe(OnProductChanged));
        // Visible only when the product includes the TelnoRenCore flag and the sport is Golf.
        // Nothing is emitted until both sources have produced a value, so until then the property
        // holds its default of false.
        _isLearningCenterVisible = productModel.Product.CombineLatest(sportActivityModel.Sport, (product, sport) => product.HasFlag(LicenseProducts.TelnoRenCore) && sport == SportEnum.Golf)
                                                       .Catch<bool, Exception>(e =>
                                                       {
                                                           // Replacing the error with an empty sequence
                                                           // completes the stream, so the property keeps its
                                                           // last value and stops updating.
                                                           Log.VM.Error(e, "Error when determining whether the learning center is visible or not");
                                                           return Observable.Empty<bool>();
                                                       }).ToProperty(this, vm => vm.IsLearningCenterVisible);
        _installedApplicationDir = applicationPaths.InstalledApplicationDir.FullName;
        _dateFormatInfo.Calendar = new GregorianCalendar();
    }

    /// <summary>
    /// Command to initiate remote help. It starts a new TeamViewer session
    /// </summary>
    public ReactiveCommand<Window, Unit> RemoteSupportCommand => _remoteSupportCommand;

    /// <summary>
    /// Created on first access and reused afterwards. OpenLearningCenterCommand below follows the
    /// same pattern.
    /// </summary>
    public ICommand OpenHelpCenterCommand => _openHelpCenterCommand ??= ReactiveCommand.Create(OpenHelpCenter);

    public ICommand OpenLearningCenterCommand => _openLearningCenterCommand ??= ReactiveCommand.Create(OpenLearningCenter);

    public bool IsLearningCenterVisible => _isLearningCenterVisible.Value;

    public string ProductVersion => ProductInformation.FormattedVersionWithCommit;

    public string Copyright
    {
        get
        {
            // Finds the first release-history entry whose major and minor numbers match the
            // running version, ignoring build and revision. When no entry matches, FirstOrDefault
            // yields a default pair whose Key is DateTime.MinValue.
            KeyValuePair<DateTime, Version> pair = ProductInformation.ReleaseDateHistory.FirstOrDefault(x => x.Value.Major == ProductInformation.Version.Major && x.Value.Minor == ProductInformation.Version.Minor);
            // Example: with no matching entry, the key is DateTime.MinValue, so the current year
            // is used. With a matching entry, that release's year is used and the range stays
            // fixed for that major.minor.
            int copyrightYear = pair.Key == DateTime.MinValue ? DateTime.Now.Year : pair.Key.Year;
            return $"Copyright© MelraLin AS 2006 - {copyrightYear.ToString(_dateFormatInfo)}. All rights reserved.";
        }
    }

    public string DatabaseVersion => MigrationManager.DatabaseVersion.ToString();

    private static readonly Uri HelpCenterUri = new Uri(@"https://support.telnoren.com/hc/en-us");

    private static readonly Uri LearningCenterUriForTelnoRen =
        new Uri(@"https://www.telnoren.com/learning-center");

    private static readonly Uri LearningCenterUriForVelsaNo =
        new Uri(@"https://www.velsano.com/learning-center");

    /// <summary>
    /// Safe to call more than once. The flag is set in finally, so a disposal that throws is not
    /// retried by a later call.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _isLearningCenterVisible.Dispose();
            cds.Dispose();
            _remoteSupportCommand.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void OnProductChanged(LicenseProducts product)
    {
        _activeProduct = product;
    }

    private static void OpenHelpCenter()
    {
        OpenWebLink(HelpCenterUri);
    }

    private void OpenLearningCenter()
    {
        // An exact comparison is used here, unlike the HasFlag test for visibility, so a product
        // value that combines TelnoRenCore with other flags opens the VelsaNo page.
        if (_activeProduct == LicenseProducts.TelnoRenCore)
        {
            OpenWebLink(LearningCenterUriForTelnoRen);
        }
        else
        {
            OpenWebLink(LearningCenterUriForVelsaNo);
        }
    }

    /// <summary>
    /// Launch failures are logged at debug level and swallowed. The help and learning center
    /// commands therefore never fail or report an error to the user.
    /// </summary>
    private static void OpenWebLink(Uri uri)
    {
        try
        {
            ProcessExtensions.Start(uri.ToString(), "");
        }
        catch (Exception e)
        {
            Log.Present.Debug(e, $"Could not navigate to {uri}");
        }
    }

    /// <summary>
    /// Runs in order: check that the bundled copy exists, focus it if already running, ask before
    /// stopping other instances, then start a new one. The window argument is not used.
    /// </summary>
    private void RemoteSupport(Window window)
    {
        var anydesk = new TeamViewerHelper(_installedApplicationDir);
        // If the bundled executable is missing, only an error dialog with a support link is shown
        // and nothing is started.
        if (!anydesk.DoesEmbeddedTeamViewerExist())
        {
            _messageDialogService.ShowErrorDialogWithLink("Remote Support application not found", "The Remote Support application that comes bundled with our application cannot be found. Please read our support article about how to start Remote Support: ", "https://support.telnoren.com/hc/en-us/articles/200968108-How-to-Use-Remote-Support");
            return;
        }
        try
        {
            // A running bundled instance is brought to the front rather than started a second
            // time.
            ProcessRunningResult result = anydesk.IsEmbeddedTeamViewerRunning();
            if (result.IsRunning)
            {
                ProcessUtils.BringToForeground(result.Process);
                return;
            }
        }
        catch (Win32Exception e)
        {
            // A Win32Exception while checking the process is logged with a localized message, and
            // no start is attempted.
            Log.General.Error(e, Loc.Service.GetString("Menu.Help.TeamViewerUnavailable"));
            return;
        }
        // Other running instances must be stopped before the bundled one starts. They are stopped
        // only if the user answers Yes.
        if (TeamViewerHelper.AreOtherTeamViewerInstancesRunning())
        {
            MessageBoxResult userChoice = _messageDialogService.ShowQuestionDialog("Other instances running",
                "There are other instances of TeamViewer already running that must be closed first. " +
                "Do you want to stop these and start Remote Support?", MessageBoxButton.YesNo, null, false);
            if (!ShouldReplaceOtherInstances(userChoice))
            {
                return;
            }
            TeamViewerHelper.KillAllTeamViewerInstances();
        }
        anydesk.StartEmbeddedTeamViewer();
    }

    /// <summary>
    /// Translate the answer we got from a Yes-No dialog box for the possibility of replacing other instances into a boolean for easier processing.
    /// </summary>
    /// <param name="userChoice">The result of a question dialog for whether we should replace other instances.</param>
    /// <returns><c>true</c> if we should continue, <c>false</c> otherwise.</returns>
    /// If we get a result that doesn't make sense, we safely say we can't continue.
    internal static bool ShouldReplaceOtherInstances(MessageBoxResult userChoice)
    {
        // Maps Yes to true. No and None map to false. Any other value is logged and also treated
        // as false, so only an explicit Yes stops other instances.
        return userChoice switch
        {
            MessageBoxResult.Yes => true,
            MessageBoxResult.No or MessageBoxResult.None => false,
            _ => InvalidContinue(),
        };

        bool InvalidContinue()
        {
            Log.General.Error($"Unknown option received, we expected only Yes or No: {userChoice}");
            return false;
        }
    }
}
