/*
 * Card layouts whose numeric value equals the card count: 4, 6 or 8.
 */
namespace MotionCatalyst.Settings.Gui
{
    public enum CardsLayoutEnum
    {
        FourCards = 4,
        SixCards = 6,
        EightCards = 8,
    }
}
