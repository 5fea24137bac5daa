/*
 * A page of recordings; the empty constructor passes null, 0, 0, so Data starts null and Count
 * starts at 0.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class GetRecordingsResponseDto : PaginatedResultDto<RecordingDto>
    {
        public GetRecordingsResponseDto() : base(null, 0, 0)
        {
        }

        public GetRecordingsResponseDto(List<RecordingDto> recordings, int limit, int offset) : base(recordings, limit, offset)
        {
        }
    }
}
