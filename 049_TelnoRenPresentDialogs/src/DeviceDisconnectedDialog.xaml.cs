/*
 * Shows a live list of disconnected devices that callers add and remove while the dialog is open,
 * binding its own Text, ButtonText and DisableDeviceCommand through DataContext = this. Every
 * access to the list locks SyncRoot, which keeps adds and removes from other threads in order with
 * the cleanup done on Closing. After each real change, UpdateDialog rebuilds the whole message
 * from the device type names plus a fixed help paragraph. Closing clears the list and sets it to
 * null, after which UpdateDialog renders only the header and the help text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Present.Dialogs {
    public partial class DeviceDisconnectedDialog : BaseMessageDialog, INotifyPropertyChanged{ 
        private IList<IDataDeviceModel> _disconnectedDeviceModels;
        
        private string _text;
        private string _buttonText;
        private ICommand _disableDeviceCommand;

        /// <summary>
        /// Chains to the parameterless constructor first, so the list exists and DataContext is set
        /// before UpdateDialog reads the list and sets Text.
        /// </summary>
        public DeviceDisconnectedDialog(string buttonText, ICommand disableDeviceCommand) : this() {
            Title = "Device was disconnected";
            
            ButtonText = buttonText;
            DisableDeviceCommand = disableDeviceCommand;
            Topmost = true;
            ShowInTaskbar = false;

            UpdateDialog();
        }

        /// <summary>
        /// Public field, so outside code can hold the same lock across several operations on the
        /// list.
        /// </summary>
        public object SyncRoot = new object();

        public DeviceDisconnectedDialog() {
            InitializeComponent();
            DisconnectedDeviceModels = new List<IDataDeviceModel>();
            DataContext = this;
            
            //For garbage collection
            Closing += DeviceDisconnectedDialog_Closing;
        }

        /// <summary>
        /// Clearing and nulling under the lock releases the device model references; the null check
        /// turns a second Closing event into a no-op.
        /// </summary>
        void DeviceDisconnectedDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lock (SyncRoot)
            {
                if (DisconnectedDeviceModels != null)
                {
                    DisconnectedDeviceModels.Clear();
                    DisconnectedDeviceModels = null;
                }
            }
        }


        private static string GetBaseText()
        {
            return "One or more devices are disconnected from the computer. \n" +
                "Please make sure the cables are plugged in and that they are powered and turned on.\n" +
                "You can also disable the devices and re-enable them later in the settings menu.";
        }

        public IList<IDataDeviceModel> DisconnectedDeviceModels
        {
            get
            {
                // Monitor locks are reentrant, so reading this property inside the lock already
                // held by AddDisconnectedDevice or UpdateDialog does not block.
                lock (SyncRoot)
                {
                    return _disconnectedDeviceModels;
                }
            }
            private set
            {
                lock (SyncRoot)
                {
                    _disconnectedDeviceModels = value;
                }
            }
        }

        public void AddDisconnectedDevice(IDataDeviceModel deviceModel)
        {
            lock (SyncRoot)
            {
                // Null and duplicate devices return early without rebuilding the text, so repeated
                // reports of the same device change nothing.
                if (deviceModel == null || DisconnectedDeviceModels.Contains(deviceModel))
                {
                    return;
                }
                DisconnectedDeviceModels.Add(deviceModel);
            }
            // Called after the lock is released; UpdateDialog takes the lock again only while it
            // reads the list.
            UpdateDialog();
        }

        public void RemoveDisconnectedDevice(IDataDeviceModel deviceModel)
        {
            lock (SyncRoot)
            {
                // Removing a device that is not listed is a no-op and does not refresh the text.
                if (deviceModel == null || !DisconnectedDeviceModels.Contains(deviceModel))
                {
                    return;
                }
                DisconnectedDeviceModels.Remove(deviceModel);
            }
            UpdateDialog();
        }

        private void UpdateDialog()
        {
            // With two devices whose type names are A and B, Text becomes "Devices not
            // found:\nA\nB\n\n" followed by the base text.
            string nextText = "Devices not found:\n";
            lock (SyncRoot)
            {
                if (DisconnectedDeviceModels != null)
                {
                    foreach (IDataDeviceModel deviceModel in DisconnectedDeviceModels)
                    {
                        nextText += deviceModel.DeviceTypeName + "\n";
                    }
                }
            }
            
            Text = nextText + "\n" + GetBaseText();
        }

        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so the setters raise it without
        /// a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public string Text
        {
            get { return _text; }
            set
            {
                // Assigning an equal string raises no change notification, so rebuilding identical
                // text does not refresh bindings.
                if (_text == value) return;
                _text = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (_buttonText == value) return;
                _buttonText = value;
                PropertyChanged(this, new PropertyChangedEventArgs("ButtonText"));
            }
        }

        public ICommand DisableDeviceCommand
        {
            get { return _disableDeviceCommand; }
            set
            {
                if (_disableDeviceCommand == value) return;
                _disableDeviceCommand = value;
                PropertyChanged(this, new PropertyChangedEventArgs("DisableDeviceCommand"));    
            }
        }
    }
}
