/*
 * One cards layout choice, with its enum value, its display name and an on/off switch that can be
 * set.
 */
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;

public interface ICardsLayoutEntryVM 
{
    CardsLayoutEnum CardsLayout { get; }
    string Name { get; }
    bool IsEnabled { get; set; }
}
