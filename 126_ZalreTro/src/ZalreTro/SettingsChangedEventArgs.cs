/*
 * Event data that names a changed setting and carries its previous value; both are set once in the
 * constructor through private setters and are read-only afterwards.
 */
using System;

namespace ZalreTro
{
    public class SettingsChangedEventArgs : EventArgs
    {
        private string propertyName;
        /// <summary>
        /// Typed as object, so value types arrive boxed and handlers must cast them back to the
        /// setting's type.
        /// </summary>
        private object oldValue;

        public SettingsChangedEventArgs(string name, object oldValue)
        {
            setPropertyName(name);
            setOldValue(oldValue);
        }

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
        }

        private void setPropertyName(string value)
        {
            propertyName = value;
        }

        public object OldValue
        {
            get
            {
                return oldValue;
            }
        }

        private void setOldValue(object value)
        {
            oldValue = value;
        }
    }
}
