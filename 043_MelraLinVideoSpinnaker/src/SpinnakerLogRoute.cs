/*
 * Enumerates destinations for Spinnaker log messages, from suppression to pass-through.
 */
namespace MelraLin.Video.Spinnaker;

internal enum SpinnakerLogRoute
{
	Suppress = 0,
	Trace = 1,
	Debug = 2,
	Warn = 3,
	PassThrough = 4,
}
