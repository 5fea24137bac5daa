using TelnoRen.Common.Exceptions;

namespace TelnoRen.Model.Hardware.Audio;

/// <summary>
/// Raised when the audio trigger cannot start streaming, with the underlying error appended to the
/// message.
/// </summary>
public class AudioTriggerDeviceException(string s, Exception exception) : TelnoRenException(exception, s);
