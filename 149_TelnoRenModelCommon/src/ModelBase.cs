using System;
using System.ComponentModel;
using System.Linq.Expressions;
using ActiveSharp.PropertyMapping;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// Provides all common methods and properties a data-bindable model object should support.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscription and notification both go through this one helper, so the event has no
        /// backing delegate field of its own.
        /// </summary>
        private readonly PropertyChangeHelper _propertyChangeHelper = new PropertyChangeHelper();

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (_propertyChangeHelper != null)
            {
                _propertyChangeHelper.NotifyPropertyChanged(this, propertyName);
            }
        }

        /// <summary>
        /// Notifies that a property has changed.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyExpresion">The property.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpresion)
        {
            // Only a plain member access such as () => Name is accepted; any other expression body
            // makes this cast throw.
            var memberExpression = (MemberExpression)propertyExpresion.Body;
            RaisePropertyChanged(memberExpression.Member.Name);
        }

        /// <summary>
        /// Implementation of the PropertyChanged event. Leverages PropertyChangeHelper.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangeHelper.Add(value); }
            remove { _propertyChangeHelper.Remove(value); }
        }

        /// <summary>
        /// Use this method in your Model setters if you do not want to use the Validations facility.
        /// </summary>
        /// <typeparam name="T">Type of Model property</typeparam>
        /// <param name="field">Field behind Model property. Pass in by reference(e.g. use 'ref').</param>
        /// <param name="value">The value to set</param>
        /// <returns>true if property was changed, otherwise false.</returns>
        protected bool SetValue<T>(ref T field, T value)
        {
            // Object.Equals compares by value, so setting an equal value gives no notification and
            // returns false.
            if (Object.Equals(field, value))
            {
                return false;
            }

            // The helper writes the field and raises the change notification.
            _propertyChangeHelper.SetValue(this, ref field, value);
            return true;
        }
    }
}
