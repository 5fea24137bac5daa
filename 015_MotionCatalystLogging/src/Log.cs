/*
 * Keeps one lazily created logger per application area, all built by the factory that Init
 * installs. Their Fatal, Error, Warn, Info and Debug events are relayed to static events of the
 * same names. Init must run first: CreateLogger, and so every area property, throws
 * LogNotInitializedException until it has. A forced Init swaps the factory and clears the cached
 * loggers, so each one is rebuilt on its next access.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MelraLin.Logging;

namespace MotionCatalyst.Logging;

public static class Log
{
    /// <summary>
    /// Serialises Init; the area properties and CreateLogger read the fields without it.
    /// </summary>
    private static readonly object _initLock = new object();

    private static volatile ISCLoggerFactory? _loggerFactory;
    private static volatile ISCLogger? _app;

    /// <summary>
    /// Per-area caches, null until first access and again after a forced Init; volatile so other
    /// threads see a reset.
    /// </summary>
    private static volatile ISCLogger? _present;
    private static volatile ISCLogger? _model;
    private static volatile ISCLogger? _analysis;
    private static volatile ISCLogger? _vm;
    private static volatile ISCLogger? _licensing;
    private static volatile ISCLogger? _collect;
    private static volatile ISCLogger? _general;
    private static volatile ISCLogger? _test;
    private static volatile ISCLogger? _perfProfile;
    private static volatile ISCLogger? _video;
    private static volatile ISCLogger? _interaction;
    private static volatile ISCLogger? _utilities;
    private static volatile ISCLogger? _ffmpeg;
    private static volatile ISCLogger? _halcon;

    /// <summary>
    /// Becomes true in the first Init and never returns to false.
    /// </summary>
    public static bool IsInitialized { get; private set; } = false;

    /// <summary>
    /// Fed by every logger that CreateLogger builds, so a handler here sees events from all areas;
    /// Trace has no static relay.
    /// </summary>
    public static event OnLogEventHandler? OnError;
    public static event OnLogEventHandler? OnFatal;
    public static event OnLogEventHandler? OnWarn;
    public static event OnLogEventHandler? OnInfo;
    public static event OnLogEventHandler? OnDebug;

    public static ISCLogger App
    {
        // Built on first access under the name "Application"; if two threads find the field null
        // together, each may build one, and the last assignment is kept.
        get { return _app ??= CreateLogger("Application"); }
    }

    public static ISCLogger Collect
    {
        get { return _collect ??= CreateLogger("Collect"); }
    }

    public static ISCLogger General
    {
        get { return _general ??= CreateLogger("General"); }
    }

    public static ISCLogger Analysis
    {
        get { return _analysis ??= CreateLogger("Analysis"); }
    }

    public static ISCLogger Interaction
    {
        // The logger name "Iact" differs from the property name.
        get { return _interaction ??= CreateLogger("Iact"); }
    }

    public static ISCLogger Licensing
    {
        get { return _licensing ??= CreateLogger("Licensing"); }
    }

    public static ISCLogger Model
    {
        get { return _model ??= CreateLogger("Model"); }
    }

    public static ISCLogger PerfProfile
    {
        get { return _perfProfile ??= CreateLogger("PerfProfile"); }
    }

    public static ISCLogger Present
    {
        get { return _present ??= CreateLogger("Present"); }
    }

    public static ISCLogger Test
    {
        get { return _test ??= CreateLogger("Test"); }
    }

    public static ISCLogger Utilities
    {
        get { return _utilities ??= CreateLogger("Utilities"); }
    }

    public static ISCLogger VM
    {
        get { return _vm ??= CreateLogger("VM"); }
    }

    public static ISCLogger Video
    {
        get { return _video ??= CreateLogger("Video"); }
    }

    public static ISCLogger FFmpeg
    {
        get { return _ffmpeg ??= CreateLogger("FFmpeg"); }
    }

    public static ISCLogger Halcon
    {
        get { return _halcon ??= CreateLogger("Halcon"); }
    }

    /// <summary>
    /// Without force, only the first call has any effect; with force, the factory is replaced and
    /// every cached area logger is cleared. Loggers already returned to callers are not touched.
    /// </summary>
    public static void Init(ISCLoggerFactory logService, bool force = false)
    {
        lock (_initLock)
        {
            if (IsInitialized && !force)
            {
                return;
            }

            // The factory is stored before the caches are cleared, so a lazy rebuild triggered by
            // a cleared field uses the new factory.
            Interlocked.Exchange(ref _loggerFactory, logService);
            Interlocked.Exchange(ref _app, null);
            Interlocked.Exchange(ref _collect, null);
            Interlocked.Exchange(ref _general, null);
            Interlocked.Exchange(ref _analysis, null);
            Interlocked.Exchange(ref _interaction, null);
            Interlocked.Exchange(ref _licensing, null);
            Interlocked.Exchange(ref _model, null);
            Interlocked.Exchange(ref _perfProfile, null);
            Interlocked.Exchange(ref _present, null);
            Interlocked.Exchange(ref _test, null);
            Interlocked.Exchange(ref _utilities, null);
            Interlocked.Exchange(ref _vm, null);
            Interlocked.Exchange(ref _video, null);
            Interlocked.Exchange(ref _ffmpeg, null);
            Interlocked.Exchange(ref _halcon, null);
            IsInitialized = true;
        }
    }

    public static ISCLogger CreateLogger(string loggerName)
    {
        if (!IsInitialized)
        {
            throw new LogNotInitializedException("Logging framework must be initialized statically before use");
        }

        // Init does not check its argument, so a null factory passes the IsInitialized test and
        // fails here with a NullReferenceException.
        var logger = _loggerFactory!.CreateLogger(loggerName);

        // Raise an event when an error message is signaled
        logger.OnFatal += RaiseOnFatal;
        logger.OnError += RaiseOnError;
        logger.OnWarn += RaiseOnWarn;
        logger.OnInfo += RaiseOnInfo;
        logger.OnDebug += RaiseOnDebug;

        return logger;
    }

    private static void RaiseOnFatal(string message, Exception e)
    {
        OnFatal?.Invoke(message, e);
    }

    private static void RaiseOnError(string message, Exception? e)
    {
        OnError?.Invoke(message, e);
    }

    private static void RaiseOnWarn(string message, Exception e)
    {
        OnWarn?.Invoke(message, e);
    }

    private static void RaiseOnInfo(string message, Exception e)
    {
        OnInfo?.Invoke(message, e);
    }

    private static void RaiseOnDebug(string message, Exception e)
    {
        OnDebug?.Invoke(message, e);
    }
}
