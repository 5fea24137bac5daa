using System;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Data.Hardware.MicMonitor
{
    public class AudioDeviceDataManager
    {
        private HardwareDataModel m_ParentModel;

        /// <summary>
        /// Initializes the Data Manager.
        /// </summary>
        /// <param name="parent"></param>
        public AudioDeviceDataManager(HardwareDataModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            m_ParentModel = parent;
        }

        /// <summary>
        /// This event is fired every time the volume changes.  
        /// </summary>
        public event Action<double> AudioValueChanged = (double val) => { };

        /// <summary>
        /// This event is fired every time the audio trigger is tripped.  
        /// </summary>
        public event Action<double, TimeSpan> AudioTriggered = (double val, TimeSpan time) => { };

        /// <summary>
        /// This event is fired when the audio trigger is reset.
        /// </summary>
        public event Action AudioUnTriggered = () => { };

        /// <summary>
        /// Each call adds handlers, so binding the same device twice forwards every event twice; a
        /// null device throws.
        /// </summary>
        public void Bind(IAudioDeviceModel device)
        {
            device.AudioTriggered += (val, time) => AudioTriggered(val, time);
            device.AudioUnTriggered += () => AudioUnTriggered();
            device.AudioValueChanged += (val) => AudioValueChanged(val);
        }
    }
}
