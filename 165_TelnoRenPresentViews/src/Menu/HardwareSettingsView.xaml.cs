/*
 * Lets the user pick an audio capture device. Bind reads the audio group box's view model and adds
 * one radio button per capture device to a shared group. It pre-checks the button for the
 * currently selected device. Checking a button writes that button's device back to the view model.
 * Bind has to run after the group box's data context is set.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel.Design;
using TelnoRen.ViewModel.Menu.HardwareSettingsViewModels;
using Microsoft.DirectX.DirectSound;

namespace TelnoRen.Present.Views.Menu
{
    public partial class HardwareSettingsView : UserControl
    { 
        AudioDevicesViewModel _vm;
        public HardwareSettingsView()
        {
            InitializeComponent();
        }

        public void Bind()
        {
            // The as-cast leaves _vm null when the context is missing or of another type, and in
            // that case Bind adds no buttons.
            _vm = AudioGroupBox.DataContext as AudioDevicesViewModel;
                 
            if (_vm != null)
            {
                foreach (DeviceInformation? di in _vm.CaptureDevices)
                {
                    RadioButton rb = new RadioButton();
                    rb.GroupName = "AudioButtons";
                    rb.Tag = di;
                    // A null entry is labelled with the description of a default
                    // DeviceInformation.
                    rb.Content = di.HasValue ? di.Value.Description : new DeviceInformation().Description;
                    rb.Style = (Style)FindResource("RadioButtonStyle1");

                    rb.Checked += new RoutedEventHandler(AudioRadioButton_Checked);
                    AudioInputStackPanel.Children.Add(rb);

                    // The handler is already attached, so checking the button here raises Checked,
                    // which writes the same device back.
                    if (_vm.SelectedDevice.Equals(di))
                    {
                        rb.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// _vm is never null here, because Bind attaches this handler only after its null check.
        /// </summary>
        private void AudioRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DeviceInformation? di in _vm.CaptureDevices)
            {
                if (di.Equals(((RadioButton) sender).Tag))
                {
                    _vm.SelectedDevice = ((RadioButton) sender).Tag as DeviceInformation?;
                }
            }
        }
    }
}
