/*
 * The constructor only loads the XAML content, and the control adds no code of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MotionCatalyst.Present.Utilities;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.UserControls.Views;

public sealed partial class LinkedUnlinkedUserControl : UserControl
{
    public LinkedUnlinkedUserControl()
    {
        InitializeComponent();
    }
}
