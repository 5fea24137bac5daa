/*
 * A page of store products; the constructor's parameter is named recordings but fills Data with
 * products.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class GetStoreProductsResponseDto : PaginatedResultDto<StoreProductDto>
    {
        public GetStoreProductsResponseDto() : base(null, 0, 0)
        {

        }

        public GetStoreProductsResponseDto(List<StoreProductDto> recordings, int limit, int offset) : base(recordings, limit, offset)
        {

        }
    }
}
