/*
 * Wraps videoRenderer1 in an IVideoElement and passes it to each ImportDVStep3VM that becomes the
 * DataContext, at construction and on every DataContextChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelnoRen.ViewModel.Menu.HardwareSettingsViewModels;
using TelnoRen.ViewModel.Wizards.Report;
using TelnoRen.ViewModel.Wizards.ImportDV;
using TelnoRen.Video.GUI;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVStep3 : UserControl
    {
        private readonly IVideoElement _videoRenderTarget;
        
        public ImportDVStep3()
        {
            
            InitializeComponent();
            // The element is created before BindViewModel reads it, so the readonly field is
            // already set; every bound view model shares this one instance.
            _videoRenderTarget = VideoElementHelper.CreateVideoElement(videoRenderer1);
            BindViewModel(DataContext);
            DataContextChanged += MyDataContextChanged;         
        }
       
        private void BindViewModel(object dataContext)
        {
            var vm = dataContext as ImportDVStep3VM;
            if (vm != null)
            {
                vm.VideoElement = _videoRenderTarget;
            }
        }

        private void UnbindViewModel(object dataContext)
        {
            
        }


        /// <summary>
        /// UnbindViewModel has an empty body, so a previous view model keeps its VideoElement
        /// reference after the switch.
        /// </summary>
        private void MyDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnbindViewModel(e.OldValue);
            BindViewModel(e.NewValue);
        }        
    }

}
