/*
 * Signals that a Foresight launch monitor can no longer reconnect.
 */
namespace MelraLin.Collect.Foresight;

public sealed class ForesightDeviceClosedException(string serial)
	: InvalidOperationException("The Foresight launch monitor " + serial + " cannot reconnect. Unplug it and plug it in again, or restart the app.");
