/*
 * Tracks the WPF application's lifecycle state and runs a cooperative shutdown. RequestExit sets
 * the state to Stopping and raises ApplicationExitRequested. It then asks every registered
 * IApplicationExitRequestHandler, and if any refuses it returns the refusals and goes no further.
 * With no refusal it runs the caller's onExiting callback, raises ApplicationExiting and
 * RequestsCloseMainWindow, and arms a delayed forced shutdown. AppState replays the latest state
 * to new subscribers, and the main window handle is always read on the application's dispatcher
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using PrettyPrintNet;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace MotionCatalyst;

public class ApplicationModel : IApplicationModel
{
    private readonly Application                                _application;
    /// <summary>
    /// Upper bound on how long RequestExit blocks waiting for ApplicationExiting handlers; once it
    /// passes, the exit goes on anyway.
    /// </summary>
    private readonly TimeSpan                                   _exitApprovalTimeout = TimeSpan.FromSeconds( 5 );
    private readonly List<IApplicationExitRequestHandler>       _exitRequestHandlers;

    /// <summary>
    /// Seeded with Starting, so a subscriber that arrives before any SetApplicationState call still
    /// gets a value at once.
    /// </summary>
    private readonly BehaviorSubject<ApplicationState>          _appState = new BehaviorSubject<ApplicationState>( ApplicationState.Starting );
    private          bool                                       _isDisposed;

    public event EventHandler?    ApplicationExitRequested;
    public event EventHandler?    ApplicationExiting;
    public event EventHandler?    RequestsCloseMainWindow;

    public ApplicationModel( Application application )
    {
        _application = application;

        _exitRequestHandlers = new List<IApplicationExitRequestHandler>();

        if( _application != null )
        {
            _application.Activated   += CurrentOnActivated;
            _application.Deactivated += CurrentOnDeactivated;
        }
    }

    public IObservable<ApplicationState> AppState => _appState;

    public void SetApplicationState( ApplicationState state )
    {
        _appState.OnNext( state );
    }

    public virtual void Dispose()
    {
        // The flag is set in finally, so even if unsubscribing or disposing throws, a second
        // Dispose returns here instead of retrying.
        if( _isDisposed ) return;

        try
        {
            if( _application != null )
            {
                _application.Activated   -= CurrentOnActivated;
                _application.Deactivated -= CurrentOnDeactivated;
            }

            _appState.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void CurrentOnActivated( object? sender, EventArgs eventArgs )
    {
        Log.General.Debug( "Application got focus." );
    }

    private void CurrentOnDeactivated( object? sender, EventArgs e )
    {
        Log.General.Debug( "Application lost focus." );
    }

    private static IntPtr GetWindowHandle( Window? window )
    {
        if( window == null ) return IntPtr.Zero;

        WindowInteropHelper wih = new WindowInteropHelper( window );
        // EnsureHandle creates the native handle if the window has not been shown yet, so a
        // non-null window yields a real handle.
        return wih.EnsureHandle();
    }

    public IntPtr GetMainWindowHandle()
    {
        // On a non-UI thread the method calls itself through Dispatcher.Invoke, where CheckAccess
        // is true, so the recursion stops after one hop and the caller blocks until it returns.
        // With no main window the result is IntPtr.Zero.
        if( _application.Dispatcher.CheckAccess() ) return GetWindowHandle( _application.MainWindow );

        return _application.Dispatcher.Invoke( GetMainWindowHandle );
    }

    public void AddExitRequestHandler( IApplicationExitRequestHandler handler )
    {
        _exitRequestHandlers.Add( handler );
    }

    public bool RemoveExitRequestHandler( IApplicationExitRequestHandler handler )
    {
        return _exitRequestHandlers.Remove( handler );
    }

    public bool ContainsExitRequestHandler( IApplicationExitRequestHandler handler )
    {
        return _exitRequestHandlers.Contains( handler );
    }
    
    public List<ApplicationExitResponse> RequestExit( object sender, Action? onExiting = null )
    {
        // The flag and the Stopping state are both set before anyone is asked, so
        // ApplicationExitRequested handlers already see them; a blocked request returns without
        // resetting either.
        ExitRequested = true;
        SetApplicationState( ApplicationState.Stopping );
        
        Log.App.Info( $"Requested by: [{sender}]" );

        RaiseApplicationExitRequested( sender );

        var responses = GetBlockingExitHandlers();
        // A non-empty list means at least one handler refused; the caller gets those refusals and
        // nothing is raised or closed.
        if( responses.Count > 0 )
        {
            Log.App.Warn( $"Request to exit blocked by: [{string.Join( ", ", responses )}]" );
            return responses;
        }

        if(onExiting != null) onExiting();
        
        // Order matters: ApplicationExiting handlers get up to _exitApprovalTimeout to finish
        // before the main window is asked to close.
        RaiseApplicationExiting( sender );
        RaiseRequestsCloseMainWindow( sender );
        
        var exitTimeout = MelraLin.Utils.Types.Extensions.TimeSpanExtensions.s( 5 );
        
        // The delay is not cancelled; if the process is still alive when it elapses, the
        // continuation logs an error and calls Shutdown with exit code 1 on the current
        // application's dispatcher.
        Task.Delay( exitTimeout )
            .ContinueWith( 
                _ =>
                {
                    Log.Model.Error( $"Timed out after {exitTimeout.ToPrettyString()} waiting for application exit. Forcing shutdown." );
                    Application.Current.Dispatcher.Invoke( () =>
                    {
                        Application.Current?.Shutdown( 1 );
                    } );
                } );

        // An empty list tells the caller the exit was approved and is underway.
        return new List<ApplicationExitResponse>();
    }

    public bool ExitRequested { get; private set; }

    /// <summary>
    /// A handler throwing is logged and counts as no blocker; the other handlers are still asked.
    /// </summary>
    private List<ApplicationExitResponse> GetBlockingExitHandlers()
    {
        var handlers = _exitRequestHandlers;

        if( handlers == null ) return new List<ApplicationExitResponse>();

        var responses = new List<ApplicationExitResponse>();

        foreach( var handler in handlers )
        {
            try
            {
                var response = handler.ApproveApplicationExitRequest();

                // Only refusals are collected, and approving handlers leave no trace: with three
                // handlers of which two refuse, the list holds two responses.
                if( !response.IsApproved ) responses.Add( response );
            }
            catch( Exception exception )
            {
                Log.App.Error( exception );
            }
        }

        return responses;
    }

    private void RaiseRequestsCloseMainWindow( object sender )
    {
        try
        {
            Log.App.Info( "Request to close main window." );
            // Raised on the calling thread with null EventArgs; a throwing subscriber is logged
            // and swallowed, so the exit still proceeds.
            RequestsCloseMainWindow?.Invoke( sender, null );
        }
        catch( Exception exception )
        {
            Log.App.Error( exception );
        }
    }

    private void RaiseApplicationExiting( object sender )
    {
        // Handlers run on a thread-pool thread, and the caller waits at most _exitApprovalTimeout;
        // on timeout the handlers keep running in the background while the exit continues.
        var complete = Task.Run( () =>
                             {
                                 try
                                 {
                                     Log.App.Info( "Notify that app is closing." );
                                     ApplicationExiting?.Invoke( sender, null );
                                 }
                                 catch( Exception exception )
                                 {
                                     Log.App.Error( exception );
                                 }
                             } )
                           .Wait( _exitApprovalTimeout );

        if( !complete )
        {
            Log.App.Warn( "Timed out waiting for ApplicationExiting event handlers to finish up. Forcing exit." );
        }
    }

    private void RaiseApplicationExitRequested( object sender )
    {
        try
        {
            Log.App.Info( "Raise event to ask if OK to exit." );
            // Subscribers cannot veto here; refusals come only from the registered exit request
            // handlers asked afterwards.
            ApplicationExitRequested?.Invoke( sender, null );
        }
        catch( Exception exception )
        {
            Log.App.Error( exception );            
        }
    }
}
