/*
 * Supplies Rx schedulers. MainThread runs work on the current WPF application's dispatcher, and
 * TaskPool uses the shared task pool scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Windows;
using MelraLin.WpfFramework;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Windows;

public sealed class WpfSchedulerProvider : ISchedulerProvider
{
    private readonly IScheduler _mainThread;

    public WpfSchedulerProvider()
    {
        var app = Application.Current
                  ?? throw new InvalidOperationException(
                      $"{nameof(WpfSchedulerProvider)} must be constructed after Application.Current is initialized.");
        // The dispatcher is captured once, so later work always goes to this application's
        // dispatcher.
        _mainThread = new DispatcherScheduler(app.Dispatcher);
    }

    public IScheduler MainThread => _mainThread;
    public IScheduler TaskPool => TaskPoolScheduler.Default;
}
