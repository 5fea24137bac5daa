/*
 * Gives an IImportDVStep3VM this view's Image element as its VideoElement so the view model can
 * render video into it; this runs at construction and again for each new DataContext.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Wizards.ImportDV
{
    public partial class ImportDVStep3
    {
        private readonly Image _videoRenderTarget;

        public ImportDVStep3()
        {
            InitializeComponent();
            _videoRenderTarget = videoRenderer1;
            //Need to bind the view model if we are supposed to or not
            BindViewModel(DataContext);

            DataContextChanged += MyDataContextChanged;
        }

        private void BindViewModel(object dataContext)
        {
            var vm = dataContext as IImportDVStep3VM;
            if (vm != null)
            {
                vm.VideoElement = _videoRenderTarget;
            }
        }

        /// <summary>
        /// Empty, so a replaced view model keeps its reference to the Image.
        /// </summary>
        private void UnbindViewModel(object dataContext)
        {
        }

        private void MyDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            UnbindViewModel(e.OldValue);
            BindViewModel(e.NewValue);
        }
    }
}
