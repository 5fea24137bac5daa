/*
 * A page of user profiles; its single constructor requires the items, limit and offset.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class GetUsersResponseDto : PaginatedResultDto<UserProfileDto>
    {
        public GetUsersResponseDto(List<UserProfileDto> items,
            int limit,
            int offset) : base(items, limit, offset)
        {
        }
    }
}
