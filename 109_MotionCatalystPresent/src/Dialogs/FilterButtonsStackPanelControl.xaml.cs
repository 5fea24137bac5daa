/*
 * Partial control class whose constructor only loads its layout from XAML.
 */
using System.Windows;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class FilterButtonsStackPanelControl
{
    #region Constructor
    public FilterButtonsStackPanelControl()
    {
        InitializeComponent();
    }

    #endregion

}
