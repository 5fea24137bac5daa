/*
 * Adapts NanoProfiler to the IDotNetProfiler interface and formats finished sessions as text. The
 * constructor sets NanoProfiler's static buffer and storage, so the most recently built wrapper
 * decides where ended sessions go. Start and Stop nest: a Start inside a running session only
 * joins it. GetReport prints a session's timings with each parent before its children and one '>'
 * per nesting level.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using EF.Diagnostics.Profiling;
using EF.Diagnostics.Profiling.Storages;
using EF.Diagnostics.Profiling.Timings;
using MelraLin.Utils.Profiling;

namespace MotionCatalyst.Profiling;

public class NanoProfilerWrapper : IDotNetProfiler
{
    private          ProfilingSession?               _session;
    /// <summary>
    /// Starts that joined a running session in this async flow; each such Stop only counts down.
    /// </summary>
    private readonly AsyncLocal<int>                 _joinedSessions = new();
    
    public NanoProfilerWrapper( Action<ITimingSession>? onSessionEnded = null )
    {
        // Static settings: the buffer holds up to 200 timing sessions, and storage passes each
        // saved session to the callback, which by default writes a console report.
        ProfilingSession.CircularBuffer = new CircularBuffer<ITimingSession>( 200 );
        ProfilingSession.ProfilingStorage = new NanoProfilerStorageInMemory( onSessionEnded ?? OnNanoProfilerSessionEnded );
    }

    public static string GetReport( ITimingSession timingSession )
    {
        var total = timingSession.DurationMilliseconds;
        var sb = new StringBuilder();
        sb.AppendLine( $"Profiling session: [{timingSession.Name}], {total} ms total)" );
        // The session itself is the root at depth 0, so its line has no '>' prefix; a step A with
        // child B prints as '> A' then '>> B'.
        foreach( var timing in TraverseTimingsPreOrder( timingSession, timingSession.Timings.ToList() ) )
        {
            var depth = GetDepth( timing );
            var indent = new string( '>', depth );
            
            sb.AppendLine( $"{indent} {timing.Name} = {timing.DurationMilliseconds} ms" );
        }

        sb.AppendLine();
        
        return sb.ToString();
    }

    public void Flag( string name ) { }
    public IDisposable Span( string name ) => ProfilingSession.Current.Step( name );
    
    public void Start( string name )
    {
        var profilingSession = ProfilingSession.Current;
        
        if( profilingSession == null )
        {
            ProfilingSession.Start( name );
            profilingSession = ProfilingSession.Current;            
        }
        else
        {
            // Counted in an AsyncLocal, so a join recorded in one async flow is unwound only by a
            // Stop running in that same flow.
            _joinedSessions.Value++;
        }

        _session = profilingSession;
    }
    
    /// <summary>
    /// discardResults is ignored. The session is stopped and handed to storage only by the Stop
    /// that matches the Start which began it; a Stop matching a joining Start leaves it running.
    /// </summary>
    public void Stop( bool discardResults = false )
    {
        if( _joinedSessions.Value > 0 ) _joinedSessions.Value--;
        else ProfilingSession.Stop();
        _session = null;
    }
    
    private static int GetDepth( ITiming timing )
    {
        // Relies on TraverseTimingsPreOrder having stored the depth; the call for a child sets it
        // before the child is yielded, because Prepend puts the parent first.
        var depth = int.Parse( timing.Data[ "depth" ] );
        return depth;
    }

    private static void OnNanoProfilerSessionEnded( ITimingSession session )
    {
        var report = GetReport( session );

        Console.WriteLine( $"NanoProfiler session [{session.Name}] ended after [{session.DurationMilliseconds} ms]\n{report}" );
    }
    
    

    private static void SetDepth( ITiming timing, int depth )
    {
        if( timing.Data == null ) timing.Data = new ConcurrentDictionary<string,string>();
        
        timing.Data[ "depth" ] = depth.ToString();
    }

    /// <summary>
    /// Children are found by scanning the whole list for a matching ParentId, recursing with depth
    /// plus one; the sequence is lazy, and each timing's depth is written into its Data as the
    /// sequence is enumerated.
    /// </summary>
    private static IEnumerable<ITiming> TraverseTimingsPreOrder( ITiming parent, IList<ITiming> allTimings, int depth = 0 )
    {
        SetDepth( parent, depth );
        
        return allTimings
              .Where( x => x.ParentId == parent.Id )
              .SelectMany( child => TraverseTimingsPreOrder( child, allTimings, depth + 1 ) )
              .Prepend( parent );
    }
    
    private class NanoProfilerStorageInMemory : IProfilingStorage
    {
        private readonly Action<ITimingSession>         _onReport;
        
        public NanoProfilerStorageInMemory( Action<ITimingSession> onReport ) => _onReport = onReport;

        public void SaveSession( ITimingSession session ) => _onReport?.Invoke( session );
    }
}
