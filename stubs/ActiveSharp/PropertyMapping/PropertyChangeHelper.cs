// Stand-in for ActiveSharp: keeps the PropertyChanged subscribers of an object and raises the
// event for the property a field backs.
using System.Collections.Generic;
using System.ComponentModel;

namespace ActiveSharp.PropertyMapping
{
    public class PropertyChangeHelper
    {
        private PropertyChangedEventHandler _handlers;

        public void Add(PropertyChangedEventHandler handler)
        {
            _handlers += handler;
        }

        public void Remove(PropertyChangedEventHandler handler)
        {
            _handlers -= handler;
        }

        public void NotifyPropertyChanged(object sender, string propertyName)
        {
            _handlers?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores <paramref name="value"/> in the field and, when it differs from the old value,
        /// raises PropertyChanged on <paramref name="sender"/> for the property the field backs.
        /// </summary>
        public void SetValue<T>(object sender, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            var property = PropertyMap.GetProperty(sender, ref field);
            field = value;
            NotifyPropertyChanged(sender, property.Name);
        }
    }
}
