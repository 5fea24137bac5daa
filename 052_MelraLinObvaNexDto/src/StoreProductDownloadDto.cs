/*
 * Carries one URL, the address for downloading a store product.
 */
namespace MelraLin.ObvaNex.Dto
{
	public class StoreProductDownloadDto
	{
		public string Url { get; set; }
	}
}
