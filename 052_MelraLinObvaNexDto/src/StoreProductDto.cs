/*
 * Store item with its price, category and identifiers, plus thumbnail lists and the recording and
 * player profile it is tied to.
 */
using System.Collections.Generic;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class StoreProductDto
    {

	    public string Name { get; set; }

	    public int ID { get; set; }

	    public string AppleProductIdentifier { get; set; }

	    public ProductCategory Category { get; set; }

	    public decimal Price { get; set; }

	    /// <summary>
	    /// A single thumbnail string, apart from the ProductThumbnails list of sized images.
	    /// </summary>
	    public string Thumbnail { get; set; }

		public List<ThumbnailDto> ProductThumbnails { get; set; }

		public List<ThumbnailDto> ProductBannerThumbnail { get; set; }

		public RecordingDto Recording { get; set; }

		public PlayerProfileDto PlayerProfileDto { get; set; }
	}
}
