using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs 
{ 
    /// <summary>
    /// A user control with the ability to select the activities to be viewed.
    /// </summary>
    public sealed partial class ActivityFilterControl : UserControl
    {

        /// <summary>
        /// Activity selection is declared in XAML; this constructor only loads that markup.
        /// </summary>
        public ActivityFilterControl()
        {
            InitializeComponent();
        }
    }
}
