/*
 * A dialog window whose view model binding does nothing; its only behaviour is closing itself when
 * the continue button is clicked.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;

namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// Interaction logic for FreeTrialDialog.xaml
    /// </summary>
    public sealed partial class FreeTrialDialog : CustomWindow, IBindWindow<IFreeTrialDialogVM>
    {
        public FreeTrialDialog()
        {
            InitializeComponent();
        }

        public void Bind(IFreeTrialDialogVM viewModel)
        {
        }

        public void Unbind(IFreeTrialDialogVM viewModel)
        {

        }

        private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a modal ShowDialog call returns false.
            Close();
        }
 
    }



}
