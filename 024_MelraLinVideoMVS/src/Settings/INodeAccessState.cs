/*
 * Exposes a node's name and readability, and re-queries its access mode.
 */
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.MVS.Settings;

internal interface INodeAccessState
{
	string Name { get; }

	bool IsReadable { get; }

	void RefreshAccessMode();
}
