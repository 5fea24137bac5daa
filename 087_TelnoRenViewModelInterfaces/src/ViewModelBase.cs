using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ActiveSharp.PropertyMapping;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Interfaces
{
	/// <summary>
	/// Serves as a base class for the view models used by this application to implement the MVVM pattern.
	/// </summary>
	/// <remarks>
	/// Sub-classes of ViewModelBase use the Model-View-VieModel (MVVM) architectural pattern, and they
	/// are designed to simplify a few of the fundamental tasks in a MVVM application.
	/// </remarks>
	public abstract class ViewModelBase : IViewModelBase
	{
        /// <summary>
        /// Single backing delegate for PropertyChanged, so subscribers added through Add and
        /// through the event end up in the same list.
        /// </summary>
        private PropertyChangedEventHandler _propertyChangeDelegate;

        /// <summary>Initializes a new instance of the ViewModelBase class.</summary>
        protected ViewModelBase()
		{
            // Captures the dispatcher of the creating thread; build the view model on the UI
            // thread if Owner is meant to refer to it.
            this.Owner = Dispatcher.CurrentDispatcher;
		}

	    /// <summary>
        /// The Dispatcher on which this view model was created.
        /// </summary>
        protected Dispatcher Owner { get; private set; }

        private ISCLogger LoggingService { get; set; }

        /// <summary>
        /// Reads the default value of the designer property metadata, which the designer host
        /// changes; at runtime this returns false.
        /// </summary>
        protected static bool InDesignMode
        {
            get
            {
                // Checked against DependencyObject so no live element instance is needed.
                return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }
		#region Event Support

        /// <summary>
        /// This method allows derived types to add the PropertyChanged event - this allows addition and removal of the
        /// PropertyChanged event handler without using the event directly.
        /// </summary>
        /// <param name="value">The property changed event delegate.</param>
        public void Add(PropertyChangedEventHandler value)
        {
            this._propertyChangeDelegate += value;
        }

        /// <summary>
        /// This method allows derived types to remove the PropertyChanged event - this allows addition and removal of
        /// the PropertyChanged event handler without using the event directly.
        /// </summary>
        /// <param name="value">The property changed event delegate.</param>
        public void Remove(PropertyChangedEventHandler value)
        {
            this._propertyChangeDelegate -= value;
        }

        /// <summary>
        /// Returns the name of the property contained in a lambda expression.  This method replaces the traditional 
        /// method of passing the property name (as a string) into a method to provide change notification for a property.  
        /// This method provides a pseudo-compile time check (if the property cannot be found a compile error is raised) 
        /// which aids with refactoring.
        /// </summary>
        /// <typeparam name="T">The type of the property contained in the lambda expression.</typeparam>
        /// <param name="propertyExpresion">The lambda expression containing the property.</param>
        /// <returns>A string containing the name of the property contained in the lambda expression.</returns>
        /// <exception cref="InvalidCastException">When the provided property not a member of the view model from which
        /// the method is called.</exception>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpresion)
        {
            // Only a direct member access such as () => Name is accepted; any other body throws
            // InvalidCastException on this cast.
            var me = (MemberExpression)propertyExpresion.Body;
            return me.Member.Name;
        }

        /// <summary>
        /// Routes subscription through Add and Remove so derived types and external callers share
        /// one handler list.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                Add(value);
            }

            remove
            {
                Remove(value);
            }
        }
		
		#endregion Event Support

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">A string containing the name of the property that has changed.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            this.NotifyPropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Notifies subscribers to the INotifyPropertyChanged event that the value of the requested property has
        /// changed - provides compile time checking of the property name using a lambda expression.
        /// </summary>
        /// <seealso cref="GetPropertyName{T}"/>
        /// <typeparam name="T">Any type - it is provided by the compiler based on the provided expression.</typeparam>
        /// <param name="propertyExpresion">The lambda expression contain the property which has changed.</param>
        /// <exception cref="InvalidCastException">When the provided property not a member of the view model from which
        /// the method is called.</exception>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpresion)
        {
            this.RaisePropertyChanged(GetPropertyName(propertyExpresion));
        }

        /// <summary>Notifies subscribers of the PropertyChanged event that a change has occurred to a property.</summary>
        /// <param name="sender">The sender of the changed property event.</param>
        /// <param name="propertyName">The name of the property having changed.</param>
        public void NotifyPropertyChanged(object sender, string propertyName)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (this._propertyChangeDelegate != null)
            {
                // The sender is passed through, so callers can raise on behalf of another object.
                this._propertyChangeDelegate(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Checks if a property already matches a desired value. Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="forceNotifyPropertyChangedEvent">Determines whether or not the PropertyChanged event will always be
        /// fired, no matter the value. Default is FALSE.</param>
        /// <returns>If the property was actually changed.</returns>
        public bool SetValue<T>(ref T field, T value, bool forceNotifyPropertyChangedEvent = false)
        {
            // Compares with the default equality comparer, so reference types without an Equals
            // override change only when the reference differs.
            if (forceNotifyPropertyChangedEvent || !EqualityComparer<T>.Default.Equals(field, value))
            {
                // The property is found from the field reference through ActiveSharp, so this must
                // run before the assignment and the field must back a property of this object.
                var propInfo = PropertyMap.GetProperty(this, ref field);
                field = value;
                // Notification is raised after the field is updated, so handlers read the new
                // value.
                this.NotifyPropertyChanged(this, propInfo.Name);
                return true;
            }

            return false;
        }
	}
}
