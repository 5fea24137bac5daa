/*
 * Tour swing products split into available and purchased sets, the available ones also in
 * paginated form.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class TourSwingsResponseDto
    {
		public IEnumerable<StoreProductDto> AvailableForPurchase { get; set; }
		
        public IEnumerable<StoreProductDto> Purchased { get; set; }
		
		public PaginatedResultDto<StoreProductDto> AvailableForPurchasePaginated { get; set; }
	}
}
