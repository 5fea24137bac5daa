/*
 * Invoice states; an unset status reads as Pending, value 0.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum InvoiceStatus
    {
        Pending,

        Paid,
    }
}
