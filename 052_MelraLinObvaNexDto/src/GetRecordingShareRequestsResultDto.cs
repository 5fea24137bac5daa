/*
 * A page of share requests; the empty constructor passes null, 0, 0, leaving Data null and Count 0
 * until they are set.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class GetRecordingShareRequestsResultDto : PaginatedResultDto<RecordingShareRequestDto>
    {
        public GetRecordingShareRequestsResultDto() : base(null, 0, 0)
        {
        }

        public GetRecordingShareRequestsResultDto(List<RecordingShareRequestDto> items, int limit, int offset) : base(items, limit, offset)
        {
        }
    }
}
