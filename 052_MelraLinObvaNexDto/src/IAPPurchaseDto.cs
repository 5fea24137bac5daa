/*
 * Pairs a product id with the receipt data of a purchase.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class IAPPurchaseDto
    {
        public int ProductId { get; set; }
        public string ReceiptData { get; set; }
    }
}
