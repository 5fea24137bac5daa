namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Pure classifier for Spinnaker log messages.
    ///
    /// The first matching rule wins, so broader catch-all patterns belong later.
    /// </summary>
    internal static class SpinnakerLogClassifier
    {
        /// <summary>
        /// Classifies a single Spinnaker log entry into a routing decision.
        /// </summary>
        /// <param name="logger">Logger name (unused by current rules, kept for future rules).</param>
        /// <param name="message">The formatted log message.</param>
        /// <param name="exceptionHResult">
        /// HResult of the attached exception, or
        /// <see langword="null"/> if none.
        /// </param>
        internal static SpinnakerLogRoute ClassifyMessage(string logger, string message, int? exceptionHResult)
        {
            // Suppress noise: SDK transport spam that carries no actionable signal.
            if (message.Contains("node does not have an increment"))
                return SpinnakerLogRoute.Suppress;

            // Ordinal prefix matches: these heartbeat and GVCP lines must begin with the exact
            // text, case included, to be suppressed.
            if (message.StartsWith("HeartBeat read unsuccessful on attempt", StringComparison.Ordinal))
                return SpinnakerLogRoute.Suppress;

            if (message.StartsWith("HeartBeatTimeout reached", StringComparison.Ordinal))
                return SpinnakerLogRoute.Suppress;

            if (message.StartsWith("GVCP READ REG - ACK ", StringComparison.Ordinal))
                return SpinnakerLogRoute.Suppress;

            // Abort and timeout errors are dropped before the Warn rules below, so a message that
            // also matches a Warn pattern is still suppressed.
            if (message.Contains("SPINNAKER_ERR_ABORT"))
                return SpinnakerLogRoute.Suppress;

            if (message.Contains("SPINNAKER_ERR_TIMEOUT"))
                return SpinnakerLogRoute.Suppress;

            if (message.Contains("Failed waiting for EventData"))
                return SpinnakerLogRoute.Suppress;

            // Matches on the exception HResult alone, whatever the message text says.
            if (exceptionHResult == -1011)
                return SpinnakerLogRoute.Suppress;

            // Camera on wrong subnet: keep Warn because it indicates actionable network config issue.
            if (message.Contains("Camera is on a wrong subnet"))
                return SpinnakerLogRoute.Warn;

            // GenTL trace output goes to the trace level.
            if (message.Contains("GenTL Trace"))
                return SpinnakerLogRoute.Trace;

            // The Warn rules from here on only apply to messages that no Suppress rule above has
            // caught.
            if (message.Contains("SocketRecv error - ERROR :b"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("SPINNAKER_ERR_NOT_INITIALIZED"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("Stream is not started"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("Could not revoke buffer"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("Camera has not started streaming"))
                return SpinnakerLogRoute.Warn;

            // Both substrings must appear; an IO error outside BeginAcquisition falls through to
            // later rules.
            if (message.Contains("Spinnaker::CameraBase::BeginAcquisition") &&
                message.Contains("SPINNAKER_ERR_IO"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("Could not read XML from device"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("UnregisterEventHandler") && message.Contains("No event is registered"))
                return SpinnakerLogRoute.Warn;

            if (message.Contains("Error writing to Device") && message.Contains("SPINNAKER_ERR_NO_DATA"))
                return SpinnakerLogRoute.Warn;

            // Init messages with any other error code are not caught here and pass through unless
            // the HResult rule below matches.
            if (message.Contains("Spinnaker::CameraBase::Init"))
            {
                if (message.Contains("SPINNAKER_ERR_INVALID_HANDLE") ||
                    message.Contains("SPINNAKER_ERR_IO"))
                    return SpinnakerLogRoute.Warn;
            }

            // Checked last so every message-text rule above takes precedence over this HResult.
            if (exceptionHResult == -1002)
                return SpinnakerLogRoute.Warn;

            // Pass-through: unknown messages go straight through so that new or
            // unrecognised diagnostics are never silently swallowed.
            return SpinnakerLogRoute.PassThrough;
        }
    }
}
