/*
 * Contract that creates media entries for playback along with the precision clock and timer
 * factories the playback timing uses.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.TimeLine;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Time;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Core.Playback;

public interface IVideoMediaEntryFactory
{
	/// <summary>
	/// Builds one entry from its index, source file, the shared player, player settings and root
	/// group. The videoSinks argument is optional and defaults to null.
	/// </summary>
	IMediaEntry Create(int index, FileInfo file, TimeLinePlayer2 player, IVideoPlayerSettings playerSettings, ITimeLineGroup rootGroup, IReadOnlyList<IVideoSink>? videoSinks = null);
	IPrecisionClockFactory CreateClockFactory();
	IPrecisionTimerFactory CreateTimerFactory();
}
