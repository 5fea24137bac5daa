/*
 * Wizard step view that hands its videoRenderer1 control to an ImportDVStep3VM as the video
 * endpoint. Binding is tried for the DataContext present at construction and again on each
 * DataContextChanged.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Video.Interfaces;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Wizards.ImportDV;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVStep3 : UserControl
    {
        private readonly IVideoEndPoint _videoRenderTarget;

        public ImportDVStep3()
        {
            InitializeComponent();

            // Give our ViewModel the endpoint it needs
            _videoRenderTarget = videoRenderer1;

            //Handle when the DataContext has been changed
            BindViewModel(DataContext);
            DataContextChanged += MyDataContextChanged;
        }

        private void BindViewModel(object dataContext)
        {
            // Any other DataContext type, including null, is ignored.
            var vm = dataContext as ImportDVStep3VM;
            if (vm != null)
                vm.VideoElement = _videoRenderTarget;
        }

        private void UnbindViewModel(object dataContext)
        {
        }

        /// <summary>
        /// The old value goes to UnbindViewModel, which has an empty body, before the new one is
        /// bound.
        /// </summary>
        private void MyDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnbindViewModel(e.OldValue);
            BindViewModel(e.NewValue);
        }
    }
}
