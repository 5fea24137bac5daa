using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.DirectShow.Clock;


/// <summary>
/// A precision clock that can also hand its underlying COM reference clock to a filter graph.
/// </summary>
public interface IDirectshowClock : IPrecisionClock
{
    IReferenceClock GetClock();
}


/// <summary>
/// The main COM interface is IReferenceClock, which provides the ability to
/// create synchronization objects for the current reference clock.  These
/// objects can be used to signal specific times or synchronize shared accesses to
/// device resources by multiple threads.  They are more time efficient and
/// much easier to use than Win32 synchronization objects because they are based
/// on a single low latency monotonic clock source (hardware dependent).  When
/// used for streaming, they provide a way to synchronize a renderer with its
/// controlling graph.  Quality management also uses these clocks for their
/// fundamental timing source.
/// 
/// [Thread safety]
/// All methods are free-threaded.
/// </summary>

[ComImport,
    Guid("56a86897-0ad4-11ce-b03a-0020af0ba770"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    SuppressUnmanagedCodeSecurity
]
public interface IReferenceClock
{
	/// <summary>
	/// Retrieves the current reference time, which should be the same as IMediaFilter::GetStartTime.
	/// </summary>
	/// <param name="pTime">Location to store the reference time at this instant</param>
    /// <returns>NS_E_NOSTREAMSTART if no stream
    /// NOERROR if success, else can only return invalid arg</returns>
    [PreserveSig]
    int GetTime(out ReferenceTime pTime);

	/// <summary>
	/// Indicate to the reference clock that the time designated by baseTime on the reference
	/// clock corresponds to the time designated by streamTime on the stream's clock.
	/// The relationship between baseTime and streamTime should be such that baseTime = streamTime + offset.
	/// </summary>
	/// <param name="baseTime">Start time offset</param>
	/// <param name="streamTime">Presentation time</param>
	/// <param name="hEvent">event to signal, either a kernel event or a semaphore, depending on the Advise method called</param>
	/// <param name="pdwAdviseCookie">cookie (can be DWORD or a pointer)</param>
	/// <returns>NOERROR if succeeds</returns>
    [PreserveSig]
    int AdviseTime(
		[In] ReferenceTime baseTime,	// base reference time
		[In] ReferenceTime streamTime,	// stream offset time
		[In] IntPtr hEvent,				// advise via this event
        out nuint pdwAdviseCookie        // where your cookie goes
        );

	/// <summary>
	/// Indicate to the reference clock that the time designated by startTime on the reference clock
	/// corresponds to the time designated by streamTime on the stream's clock.
	/// Then signal the semaphore designated by hSemaphore periodically when the offset between the
	/// two clocks reaches multiples of periodTime, using the semaphore's initial count as a base offset.
	/// </summary>
	/// <param name="startTime">Start time offset</param>
	/// <param name="periodTime">Period between notifications</param>
	/// <param name="hSemaphore">Semaphore to release periodically</param>
	/// <param name="pdwAdviseCookie">cookie</param>
	/// <returns>NOERROR if succeeds</returns>
	[PreserveSig]
    int AdvisePeriodic(
		[In] ReferenceTime startTime,	// reference clock time
		[In] ReferenceTime periodTime,	// period of event notification over the stream
		[In] IntPtr hSemaphore,			// advise via a semaphore
        out nuint pdwAdviseCookie        // where your cookie goes
        );

	/// <summary>
	/// The Unadvise method is used to cancel a notification that was previously scheduled with one of the advise methods.
	/// </summary>
	/// <param name="dwAdviseCookie">The value of pdwAdviseCookie returned by one of the Advise methods.</param>
	/// <returns>NOERROR - Success</returns>
	[PreserveSig]
    int Unadvise([In] nuint dwAdviseCookie);
}



/// <summary>
/// The type of IMediaFilterX interfaces that a renderer can expose.  Must be implemented by the filter.  
/// Its relationship with a reference clock is another main point of its interface.  This interface is 
/// derived from IPersist.  This allows a filter to be persistable, meaning that it can exist in a permanent, 
/// not only a temporary state.  An example of this is to save the settings of a filter when it is no longer needed.  
/// Several important events are described to control a filter (possibly later l ) save its state.  For example, 
/// the Stop method can tell the filter to release any devices it was using and puts the filter into a stopped (inactive) state.  
/// To restart the filter, the Pause or Run methods must be called.  All of the time parameters that the filter interface uses 
/// are of type TIME, which is essentially the same size as an 8 byte unsigned value.  Most often it is the reference time for a 
/// reference clock, which uses 100 nanoseconds as its base unit of timing.  However, it can also be expressed in other units 
/// standard to the filter.  Two methods deal with setting a reference clock for the filter.  One sets the filter's reference 
/// clock to an arbitrary clock filter, and the other one returns the clock filter that the filter is using.
/// 
/// [Thread safety]
/// All methods are free-threaded.
/// </summary>



[ComImport,
    Guid("56a86899-0ad4-11ce-b03a-0020af0ba770"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    SuppressUnmanagedCodeSecurity
]
public interface IMediaFilter : DirectShowLib.IPersist
{
	/// <summary>
	/// Redeclared with new so the vtable keeps IPersist's slot first, ahead of the IMediaFilter
	/// methods.
	/// </summary>
	[PreserveSig]
	new int GetClassID(out Guid pClassID);

	/*
	 * Stop all activity
	 */
	[PreserveSig]
	int Stop();

	/*
	 * Pause streaming
	 */
	[PreserveSig]
	int Pause();

	/*
	 * Run from tStart, where tStart is in REFERENCE_TIME units
	 */
	[PreserveSig]
	int Run([In] long tStart);

	/*
	 * Get the graph or filter activity state
	 *
	 * returns S_FALSE if timeout occurs during transition, VFW_S_STATE_INTERMEDIATE will also be returned in this case
	 *
	 * returns VFW_S_CANT_CUE if filter is inactive due to clock not starting
	 * returns VFW_S_STATE_INTERMEDIATE if the filter has not yet transitioned to paused
	 * returns E_FAIL if some other error status (and sets filtState to State_Running)
	 * may also return other filter return codes
	 */
	[PreserveSig]
	int GetState(
		[In] int dwMilliSecsTimeout,	// Time to wait
		out FilterState filtState // The state of the filter
        ); 

	/*
	 * Set the clock used for synchronisation
	 */
	[PreserveSig]
	int SetSyncSource([In] IReferenceClock pClock);

	/*
	 * Return current clock
	 */
	[PreserveSig]
	int GetSyncSource(out IReferenceClock pClock);
}
