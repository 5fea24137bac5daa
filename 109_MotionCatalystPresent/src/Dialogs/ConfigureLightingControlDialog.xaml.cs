/*
 * Dialog for lighting control settings. Its OK handler only closes the window, and Bind and Unbind
 * attach nothing to the view model.
 */
using System.Windows;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace MotionCatalyst.Present.Dialogs 
{
    /// <summary>
    /// A dialog to let the user configure lighting control.
    /// </summary>
    public sealed partial class ConfigureLightingControlDialog : IBindWindow<ILightingConfigureDialogVM>
    {

        public ConfigureLightingControlDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing here sets no DialogResult and passes no value to the view model.
        /// </summary>
        private void HandleOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Bind(ILightingConfigureDialogVM viewModel)
        {
        }

        public void Unbind(ILightingConfigureDialogVM viewModel)
        {
        }

    }
} 
