using System;

namespace ZalreTro
{
    /// <summary>
    /// Base of all device settings: serializable, clonable, and reports changes of its values.
    /// </summary>
    public abstract class AbstractSettings : IMxSerializable
    {
        /// <summary>
        /// Raised after a setting changed, with its name and old value.
        /// </summary>
        public event SettingsChangedHandler SettingsChanged;

        protected void OnSettingsChanged(string propertyName, object oldValue)
        {
            SettingsChangedHandler handler = SettingsChanged;
            if (handler != null)
                handler(this, new SettingsChangedEventArgs(propertyName, oldValue));
        }

        /// <summary>
        /// Produces an independent copy of these settings.
        /// </summary>
        public abstract AbstractSettings CloneSettings();

        public abstract void GetObjectData(MxSerializationInfo info, MxSerializationType type);
    }
}
