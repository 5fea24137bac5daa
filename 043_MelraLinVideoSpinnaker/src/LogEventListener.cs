/*
 * Forwards Spinnaker SDK log events into the application log under a logger named "Spinnaker". A
 * classifier first decides each event's route from its logger name, message and exception HResult.
 * It can drop the event or force a level; only the PassThrough route keeps the SDK's own level.
 */
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using SpinnakerNET;

namespace MelraLin.Video.Spinnaker
{
    internal sealed class LogEventListener : ManagedLoggingEventHandler
    {
        private readonly ISCLogger _logger;

        public LogEventListener()
        {
            _logger = Log.CreateLogger("Spinnaker");
        }

        public override void OnLogEvent(ManagedLoggingEventData loggingEventData)
        {
            // The SDK logger name goes before the text, so a line reads "<logger> <message>" at
            // every level.
            FormattableString message = $"{loggingEventData.Logger} {loggingEventData.Message}";
            // When there is no exception object, the HResult passed along is null.
            SpinnakerLogRoute route = SpinnakerLogClassifier.ClassifyMessage(loggingEventData.Logger, loggingEventData.Message, loggingEventData.ExceptionObject?.HResult);
            switch (route)
            {
                case SpinnakerLogRoute.Suppress:
                    return;
                case SpinnakerLogRoute.Trace:
                    _logger.Trace(message);
                    return;
                case SpinnakerLogRoute.Debug:
                    _logger.Debug(message);
                    return;
                case SpinnakerLogRoute.Warn:
                    _logger.Warn(message);
                    return;
                // Maps the SDK level onto the app's fewer levels. For example, Critical becomes
                // Error, and Alert through Notice all collapse to Warn.
                case SpinnakerLogRoute.PassThrough:
                    switch (loggingEventData.Level)
                    {
                        case ManagedLoggingLevel.Fatal:
                            _logger.Fatal(message);
                            return;
                        case ManagedLoggingLevel.Critical:
                            _logger.Error(message);
                            return;
                        case ManagedLoggingLevel.Alert:
                        case ManagedLoggingLevel.Error:
                        case ManagedLoggingLevel.Warning:
                        case ManagedLoggingLevel.Notice:
                            _logger.Warn(message);
                            return;
                        case ManagedLoggingLevel.Info:
                            _logger.Info(message);
                            return;
                        case ManagedLoggingLevel.Debug:
                            _logger.Debug(message);
                            return;
                        // Off and NotSet events are dropped silently rather than logged.
                        case ManagedLoggingLevel.Off:
                        case ManagedLoggingLevel.NotSet:
                            return;
                        // A level not listed here throws instead of being logged, with the level
                        // attached to the exception's data.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(loggingEventData.Level)).AddData(loggingEventData.Level);
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(route)).AddData(route);
            }
        }
    }
}
