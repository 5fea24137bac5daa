/*
 * Contract for a disposable timeline-backed media entry. It loads with progress reporting and
 * cancellation, and its video sink list can be replaced and toggled on or off.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.TimeLine;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading;

namespace MelraLin.Video.Core.Playback;

public interface IMediaEntry : IDisposable
{
	void Load(IProgress<double> progress, CancellationToken cancellationToken);
	IReadOnlyList<IVideoSink> Sinks { get; set; }
	MelraLin.TimeLine.TimeLine TimeLine { get; }
	bool Enabled { get; set; }
}
