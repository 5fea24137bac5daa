/*
 * Contract for a pool that takes in video frames, serves a settable list of sinks and exposes the
 * time span of its ring buffer. Callers report each frame as received or dropped, one at a time or
 * as a dropped count. Received and dropped counts and the average time per frame are published as
 * observables. Stop takes a stop configuration and an optional cancellation token, and
 * asynchronously returns an array of frame references.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text.Unicode;
using System.Threading;
using MelraLin.Utils.Types;
using System.Threading.Tasks;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Core;

public interface IVideoBufferPool
    : IDisposable
{
	//permanent:
	IObservable<TimeSpan> AverageTimePerFrame { get; }
	IReadOnlyList<IVideoSink> Sinks { get; set; }
	IObservable<Int32> NumFramesDropped { get; }
	IObservable<Int32> NumFramesReceived { get; }

	//Resizing/Clearing of different buffer types needs to be carefully coordinated w/ derived classes for these.
	void FrameDropped( Ref<IVideoFrame> videoFrame );

	void FrameReceived
	(
		Ref<IVideoFrame> videoFrame,
		Boolean canDelayCopy );

	void FramesDropped( UInt32 num );
	TimeInterval GetRingBufferTimeInterval();
	Task<RefArray<IVideoFrame>> Stop( IStopConfiguration stopConfiguration, CancellationToken ct = default );
}
