/*
 * Keeps one calibration notification per pressure pad identifier. A notification is created on
 * Add, disposed on Remove, and any remaining ones are disposed when the registry itself is
 * disposed. A single lock guards the dictionary and the disposed flag, while Dispose and Init on
 * notifications run outside it. Init is queued on the scheduler given at construction, so an added
 * notification is initialized later, and failures there are logged instead of thrown.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;

namespace TelnoRen.Model.Notifications
{
  public sealed class PressurePadNotificationRegistry : IDisposable
  {
    private readonly object _gate = new();
    private readonly Dictionary<PressurePadIdentifier, PressurePadNotification> _notifications = new();
    private readonly IMessageDialogService _messageDialogService;
    private readonly IScheduler _initScheduler;
    private bool _isDisposed;

    public PressurePadNotificationRegistry(IMessageDialogService messageDialogService, IScheduler initScheduler)
    {
      _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
      _initScheduler = initScheduler ?? throw new ArgumentNullException(nameof(initScheduler));
    }

    public void Add(IPressurePadDevice pressurePadDevice)
    {
      // The notification is built before the lock is taken, so each early return below must
      // dispose the rejected instance.
      var calibrationNotification = new PressurePadNotification(pressurePadDevice, _messageDialogService);

      lock (_gate)
      {
        if (_isDisposed)
        {
          Log.App.Debug($"Not adding a calibration notification for the pressure pad with id {pressurePadDevice.Identifier}: the registry is disposed");
          calibrationNotification.Dispose();
          return;
        }

        // A second Add for the same identifier keeps the first notification and discards the new
        // one.
        if (!_notifications.TryAdd(pressurePadDevice.Identifier, calibrationNotification))
        {
          Log.App.Error($"A calibration notification is already registered for the pressure pad with id {pressurePadDevice.Identifier}");
          calibrationNotification.Dispose();
          return;
        }
      }

      Log.App.Debug($"Added pressure pad with id {pressurePadDevice.Identifier}");

      // Init is deferred to the scheduler after the lock is released. Any exception it throws is
      // logged with the pad identifier rather than reaching the caller of Add.
      _initScheduler.Schedule(() =>
      {
        try
        {
          calibrationNotification.Init();
        }
        catch (Exception ex)
        {
          Log.App.Error(ex, $"Error when initializing the calibration notification for the pressure pad with id {pressurePadDevice.Identifier}");
        }
      });
    }

    public void Remove(IPressurePadDevice pressurePadDevice)
    {
      PressurePadNotification notification;
      lock (_gate)
      {
        // Removing an identifier that was never added is only logged at debug level.
        if (!_notifications.Remove(pressurePadDevice.Identifier, out notification))
        {
          Log.App.Debug($"No calibration notification to remove for the pressure pad with id {pressurePadDevice.Identifier}");
          return;
        }
      }

      notification.Dispose();

      Log.App.Debug($"Removed pressure pad with id {pressurePadDevice.Identifier}");
    }

    public void Dispose()
    {
      List<PressurePadNotification> toDispose;
      lock (_gate)
      {
        // Because the flag is set under the same lock, any later Add disposes its new notification
        // immediately. The values are copied so disposal can run outside the lock.
        _isDisposed = true;
        toDispose = _notifications.Values.ToList();
        _notifications.Clear();
      }

      foreach (var notification in toDispose)
      {
        notification.Dispose();
      }
    }
  }
}
