/*
 * A page of user search results; the empty constructor passes null, 0, 0, leaving Data null.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class SearchUsersResultDto : PaginatedResultDto<UserProfileDto>
    {
        public SearchUsersResultDto(List<UserProfileDto> items, int limit, int offset) 
            : base(items, limit, offset)
        {
        }

        public SearchUsersResultDto() : base(null, 0, 0)
        {
            
        }
    }
}
