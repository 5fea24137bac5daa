/*
 * Billing periods; an unset field reads as Monthly, value 0.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum BillingPeriod
    {
        Monthly,

        Yearly,
    }
}
