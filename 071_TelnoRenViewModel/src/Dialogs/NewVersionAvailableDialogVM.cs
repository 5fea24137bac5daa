/*
 * Presents the newest eligible release from a license validation response as an update prompt. The
 * constructor copies the release's download page, version name and beta flag into bindable
 * properties, then builds the body text and the header from them. UpdateCommand opens the download
 * page, closes the dialog and asks the application to exit, while CancelCommand only closes the
 * dialog.
 */
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class NewVersionAvailableDialogVM : ViewModelDialogBase, INewVersionAvailableDialogVM, IDialogVM
{
	private readonly IApplicationModel _applicationModel;

	private ICommand? _downloadCommand;

	private ICommand? _okCommand;

	private string? _changelog;

	private string? _downloadText;

	private string? _friendlyVersionName;

	private string? _newVersionAvailableUri;

	private bool _newReleaseIsBeta;

	public string? NewVersionAvailableUri
	{
		get { return _newVersionAvailableUri; }
		set { _ = this.RaiseAndSetIfChanged(ref _newVersionAvailableUri, value); }
	}

	public string? FriendlyVersionName
	{
		get { return _friendlyVersionName; }
		set { _ = this.RaiseAndSetIfChanged(ref _friendlyVersionName, value); }
	}

	public string? Changelog
	{
		get { return _changelog; }
		set { _ = this.RaiseAndSetIfChanged(ref _changelog, value); }
	}

	public string? DownloadText
	{
		get { return _downloadText; }
		set { _ = this.RaiseAndSetIfChanged(ref _downloadText, value); }
	}

	public string? DialogHeader { get; set; }

	public bool NewReleaseIsBeta
	{
		get { return _newReleaseIsBeta; }
		private set { _ = this.RaiseAndSetIfChanged(ref _newReleaseIsBeta, value); }
	}

	/// <summary>
	/// Both commands are created on first access and then cached. _downloadCommand backs
	/// UpdateCommand and _okCommand backs CancelCommand.
	/// </summary>
	public ICommand UpdateCommand => _downloadCommand ?? (_downloadCommand = ReactiveUI.ReactiveCommand.Create(Update));

	public ICommand CancelCommand => _okCommand ?? (_okCommand = ReactiveUI.ReactiveCommand.Create(base.RaiseCloseDialog));

	public NewVersionAvailableDialogVM(Response licenseValidationResponse, IApplicationModel applicationModel)
	{
		ArgumentNullException.ThrowIfNull(licenseValidationResponse);
		_applicationModel = applicationModel ?? throw new ArgumentNullException("applicationModel");
		var responseVersion = licenseValidationResponse.Versions.LatestEligible;
		NewVersionAvailableUri = responseVersion.DownloadPageURL;
		FriendlyVersionName = responseVersion.Version;
		// The beta flag must be set before the text below is built, because DownloadText and
		// DialogHeader both branch on it. For a beta release, " (beta)" follows the version name
		// and the beta header is chosen.
		NewReleaseIsBeta = responseVersion.ReleaseType == TelnoRen.Licensing.Core.Api.v2.Types.ReleaseType.Beta;
		DownloadText = "Click Update to get the latest features and improvements.\n\n" + $"Version: {FriendlyVersionName}" + (NewReleaseIsBeta ? " (beta)" : "");
		DialogHeader = (NewReleaseIsBeta ? "A new beta version is available" : "A new version is available");
	}

	private void Update()
	{
		// The steps run in this order: open the page, close the dialog, then request exit. An
		// exception from any of them is logged and skips the steps after it, so the application
		// keeps running.
		try
		{
			BrowserHelper.Browser.TryOpenUrl(NewVersionAvailableUri);
			RaiseCloseDialog();
			_applicationModel.RequestExit(this, null);
		}
		catch (Exception ex)
		{
		    Log.VM.Error(ex, "failed");
		}
	}
}
