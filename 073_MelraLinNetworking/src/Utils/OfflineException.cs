/*
 * Adds nothing to Exception. Only its type tells it apart.
 */
using System;

namespace MelraLin.Networking.Utils {
	public class OfflineException : Exception { }
}
