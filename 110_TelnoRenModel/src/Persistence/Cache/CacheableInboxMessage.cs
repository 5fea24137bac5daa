/*
 * Pairs a recording share request with the recording it refers to, holding both DTOs in settable
 * properties that the constructor fills.
 */
using MelraLin.ObvaNex.Dto;

namespace TelnoRen.Model.Persistence.Cache;

public sealed class CacheableInboxMessage
{
    public CacheableInboxMessage(
        RecordingShareRequestDto recordingShareRequest,
        RecordingDto recording)
    {
        RecordingShareRequestDto = recordingShareRequest;
        RecordingDto = recording;
    }

    public RecordingShareRequestDto RecordingShareRequestDto { get; set; }

    public RecordingDto RecordingDto { get; set; }
}
