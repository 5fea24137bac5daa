/*
 * Logs a user in to the online service and tracks the login state, raising an event whenever the
 * in-progress, logged-in, failed or profile state changes. The constructor starts an automatic
 * login from saved settings. Each call to TryLogInAsync cancels any earlier attempt and gives the
 * new one its own cancellation source. A finishing attempt may change shared state only while that
 * source is still current, so a superseded or logged-out attempt cannot overwrite newer state. All
 * of this shared state is guarded by one lock.
 */
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.ObvaNex.Client.Repository;

namespace TelnoRen.Model.Online;


public sealed class ObvaNexLoginModel
{
  private readonly Lock _syncRoot = new();
  private readonly IObvaNexRepository _onlineRepository;
  private bool _isLoggingIn;
  private Task _loginTask;
  private CancellationTokenSource _loginTaskCancelSource;
  private UserProfileDto _userProfile;
  private bool _isLoggedIn;

  private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
  private readonly GeneralSettings _settings;

  private bool _isLoginFailed;

  public event Action<bool> IsLoggingInChanged;

  public event Action<bool> IsLoggedInChanged;

  public event Action<bool> IsLoginFailedChanged;

  public event Action<UserProfileDto> UserProfileChanged;

  public ObvaNexLoginModel([NotNull] IObvaNexRepository onlineRepository,
    [NotNull] ICollectAnalyticsFactory collectAnalyticsFactory,
    GeneralSettings settings)
  {
    ArgumentNullException.ThrowIfNull(settings);

    _onlineRepository = onlineRepository;
    _collectAnalyticsFactory = collectAnalyticsFactory;
    _settings = settings;
    var username = settings.ObvaNexUsername;
    var password = settings.GetDecryptedOnlinePassword();

    // Auto-login runs only when "remember login" is set and both the saved user name and the
    // decrypted password are non-blank; the task is not awaited.
    if (settings.ObvaNexRememberLogin && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
    {
      TryLogInAsync(username, password).ForgetAsync();
    }
  }

  public void LogOut(bool clearCredentials = true)
  {
    // The same lock is entered again by CancelPendingLogin, and also when LogOut runs inside
    // UpdateLoginStateIfOwner, so this depends on the lock allowing reentry.
    using var _ = _syncRoot.EnterScope();

    // Cancelling first clears the current cancellation source, so the cancelled attempt's
    // ownership checks fail and it leaves the state reset here alone.
    CancelPendingLogin();

    if (clearCredentials)
    {
      _settings.UpdateAndSaveIfNeeded(v => v.ObvaNexUsername, null);
      _settings.UpdateAndSaveIfNeeded(v => v.ObvaNexPassword, null);
    }

    // Removing the credentials provider stops the repository from sending the old credentials on
    // later requests.
    _onlineRepository.SetCurrentUserCredentialsProvider(null);
    UserProfile = null;
    IsLoggedIn = false;
    IsLoggingIn = false;
  }

  public Task TryLogInAsync(string username, string password)
  {
    using var _ = _syncRoot.EnterScope();

    Log.Model.Info($"Trying to log in with user name [{username}].");
    CancelPendingLogin();
    _loginTaskCancelSource = new();
    // InternalLogInAsync runs synchronously under this lock until its first await, so its state
    // changes up to the request happen while the lock is held.
    return _loginTask = InternalLogInAsync(username, password, _loginTaskCancelSource.Token);
  }

  public bool IsLoggedIn
  {
    get => _isLoggedIn;
    private set
    {
      if (_isLoggedIn == value)
      {
        return;
      }

      _isLoggedIn = value;
      IsLoggedInChanged?.Invoke(value);
    }
  }

  public bool IsLoginFailed
  {
    get => _isLoginFailed;
    private set
    {
      if (_isLoginFailed == value)
      {
        return;
      }

      _isLoginFailed = value;
      IsLoginFailedChanged?.Invoke(value);
    }
  }

  public bool IsLoggingIn
  {
    get => _isLoggingIn;
    set
    {
      if (_isLoggingIn == value)
      {
        return;
      }

      _isLoggingIn = value;
      IsLoggingInChanged?.Invoke(value);
    }
  }
  
  public UserProfileDto UserProfile
  {
    get => _userProfile;
    // Unlike the flag setters, this raises the event on every set, including null to null.
    private set
    {
      _userProfile = value;
      UserProfileChanged?.Invoke(_userProfile);
    }
  }

  private async Task InternalLogInAsync(string userName, string password, CancellationToken cancellationToken = default)
  {
    if (IsLoggedIn)
    {
      Log.Model.Warn("Already logged in.");
      return;
    }

    TryLoginCredentialsProvider onlineCredentialsProvider = new(userName, password);
    // The credentials go to the repository before the request because GetUserProfileAsync
    // authenticates through the current provider.
    _onlineRepository.SetCurrentUserCredentialsProvider(onlineCredentialsProvider);

    IsLoggingIn = true;
    IsLoginFailed = false;
    _collectAnalyticsFactory.CreateForLogin().CollectMethodAsync(LoginCollectMethodEnum.None);

    try
    {
      var response = await _onlineRepository.GetUserProfileAsync(cancellationToken);

      if (!UpdateLoginStateIfOwner(() =>
          {
            UserProfile = response;
            IsLoggedIn = true;
          }, cancellationToken))
      {
        // A successful response from a superseded attempt is turned into a cancellation, so the
        // catch below logs it, skips the state change and rethrows.
        throw new OperationCanceledException(cancellationToken);
      }
    }
    catch (OperationCanceledException)
    {
      Log.Model.Info("Log in canceled");
      // If this attempt still owns the state, LogOut(false) resets the flags but keeps the saved
      // credentials, and it also clears the cancellation source, so the finally block then does
      // nothing.
      UpdateLoginStateIfOwner(() => LogOut(false), cancellationToken);
      throw;
    }
    catch (Exception e)
    {
      Log.Model.Warn("Log in failed");
      UpdateLoginStateIfOwner(() =>
      {
        // LogOut() with its default argument also erases the saved user name and password before
        // the failure flag is set.
        LogOut();
        IsLoginFailed = true;
      }, cancellationToken);
      throw new ObvaNexLoginModelException("Login failed", e);
    }
    finally
    {
      UpdateLoginStateIfOwner(() => IsLoggingIn = false, cancellationToken);
    }
  }

  private bool UpdateLoginStateIfOwner(Action update, CancellationToken cancellationToken)
  {
    using var _ = _syncRoot.EnterScope();

    // Ownership is decided by token equality. For example, if attempt A is replaced by attempt B,
    // the current source belongs to B and A gets false. After a logout the source is null, so
    // every attempt gets false.
    if (_loginTaskCancelSource?.Token != cancellationToken)
    {
      return false;
    }

    update();
    return true;
  }

  private void CancelPendingLogin()
  {
    using var _ = _syncRoot.EnterScope();

    if (_loginTask == null)
    {
      return;
    }

    // The fields are cleared before Cancel so that any code run by the cancellation already sees
    // no current attempt.
    CancellationTokenSource loginTaskCancelSource = _loginTaskCancelSource;
    _loginTask = null;
    _loginTaskCancelSource = null;
    loginTaskCancelSource.Cancel();
  }

}

internal sealed class TryLoginCredentialsProvider(string userName, string password) : IOnlineCredentialsProvider
{
  public string Password { get; } = password;
  public string UserName { get; } = userName;
}

/// <summary>
/// The original error is kept as the inner exception.
/// </summary>
public sealed class ObvaNexLoginModelException(string message, Exception exception)
    : Exception(message, exception);
