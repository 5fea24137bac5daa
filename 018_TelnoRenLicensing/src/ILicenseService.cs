using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using System;

namespace TelnoRen.Licensing;

/// <summary>
/// Implements a service to valid the installed license.
/// </summary>
public interface ILicenseService : IDisposable
{
	/// <summary>
	/// Gets information about the license. This may be null if no license could be installed.
	/// </summary>
	/// <value>The license information.</value>
	MotionCatalystLicense? LicenseInformation { get; }
	/// <summary>
	/// Read together with RemoteVerificationState and RemoteCheckResponse, which describe the
	/// outcome of the remote check.
	/// </summary>
	bool IsRemoteVerificationActive { get; }

	/// <summary>
	/// Gets the remote check response, if it is any.
	/// </summary>
	/// <value>The remote check response.</value>
	Response? RemoteCheckResponse { get; }

	RemoteVerificationStateEnum RemoteVerificationState { get; }
	/// <summary>
	/// Result of the last clock check. With LicenseTimeHelperTimeServers, IsSystemClockCorrect is
	/// false only when the saved verified time is more than 48 hours ahead of the system clock.
	/// </summary>
	SmartTime SmartTimeResult { get; }

	/// <summary>
	/// Occurs when the current license has changed be it a new license was installed or the license service could find one.
	/// </summary>
	event Action LicenseChanged;

	/// <summary>
	/// Occurs when the remote verification has changed be it by a new check of the current found license or a new license has been installed and the verification is done.
	/// </summary>
	event Action<Response?> RemoteVerificationChanged;

	/// <summary>
	/// Starts the remote check process.
	/// </summary>
	void StartRemoteCheck();

	/// <summary>
	/// Determines whether there is an installed license. This is used to determine if the product is installed.
	/// </summary>
	bool HasInstalledLicense();

	/// <summary>
	/// Checks if all is well with the installed license and returns true if that is the case.
	/// This is a fully up-to-date check using the last result from the remote server.
	/// </summary>
	/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
	bool IsValid();

	/// <summary>
	/// Occurs when remote server check state changes.
	/// </summary>
	event Action<LicenseService.RemoteCheckEventType> RemoteCheckEvent;

	/// <summary>
	/// Determines if updates have expired for the installed license.
	/// </summary>
	/// <returns></returns>
	bool HasUpdatesExpired();

	/// <summary>
	/// Determines if a new version is available. The result is false if there is no license responding to the server queries.
	/// </summary>
	/// <returns><c>true</c> if [is new version available]; otherwise, <c>false</c>.</returns>
	bool IsNewVersionAvailable();

	/// <summary>
	/// Determines if an upgrade is available for the current license. The result is false if there is no license responding to the server queries.
	/// </summary>
	/// <returns></returns>
	bool CanUpgrade();

	/// <summary>
	/// Determines whether the license installed is a trial license which is a valid but restricted license.
	/// </summary>
	/// <returns><c>true</c> if is this instance is trial; otherwise, <c>false</c>.</returns>
	bool IsTrial();

	/// <summary>
	/// Verifies the license key is valid - with or without any server consultation starts and starts the installation of the license.
	/// </summary>
	bool VerifyAndInstallLicenseKey(string licenseKey);

	/// <summary>
	/// Occurs when the verification step has changed with regards to registry data, file data, license file & license key ok or not found.
	/// </summary>
	event Action<LicenseVerification> LicenseVerificationChanged;

	/// <summary>
	/// Determines if the currently installed license has expired. The result is <c>false</c> if the expiry date is not set.
	/// </summary>
	/// <returns></returns>
	bool HasLicenseExpired();

	/// <summary>
	/// Determines if the current product is supported. This would require that the license contain support for this product.
	/// </summary>
	/// <returns></returns>
	bool IsProductSupported();

	/// <summary>
	/// Determines if a newer build than the license allows has been installed.
	/// </summary>
	/// <returns></returns>
	bool HasNewerVersionThanLicenseAllows();

	/// <summary>
	/// Determine if the license is about to expire.
	/// </summary>
	/// <returns></returns>
	bool IsLicenseAboutToExpire();

	/// <summary>
	/// Determine if the updates are about to expire.
	/// </summary>
	/// <returns></returns>
	bool IsUpdatesAboutToExpire();

	/// <summary>
	/// ResponseExtensions.GetLicenseStatus maps verification codes below 100 to RemoteError, which
	/// is separate from a valid or invalid license.
	/// </summary>
	bool IsResponseError();

	bool HasActivities();

	/// <summary>
	/// Determines whether the license is registered on another computer.
	/// </summary>
	/// <returns></returns>
	bool IsLicenseRegisteredOnAnotherComputer();

	/// <summary>
	/// Gets or sets a value indicating whether online validation is required.
	/// </summary>
	/// <value><c>true</c> if [online validation required]; otherwise, <c>false</c>.</value>
	bool OnlineValidationRequired { get; set; }

	/// <summary>
	/// Gets a value indicating whether TelnoRen has heard from the remote license server.
	/// </summary>
	/// <value><c>true</c> if [TelnoRen has heard from the remote license server]; otherwise, <c>false</c>.</value>
	bool HasLicenseServerAnswered { get; }
}
