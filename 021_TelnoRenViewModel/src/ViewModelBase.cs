/*
 * Common base for the view models. It implements INotifyPropertyChanged with a locked event
 * accessor and a helper that stores a value and notifies only on change. It also records the
 * dispatcher of the creating thread and reports whether the code runs inside a designer.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using TelnoRen.Common.Logging;
using ComponentModel = System.ComponentModel;

namespace TelnoRen.ViewModel
{
    public abstract class ViewModelBase : ComponentModel.INotifyPropertyChanged
    {
        protected ViewModelBase()
        {
            // Dispatcher.CurrentDispatcher belongs to the thread running the constructor and is
            // created for that thread if none exists. Owner is therefore the UI dispatcher only
            // when the view model is created on the UI thread.
            Owner = Dispatcher.CurrentDispatcher;
        }
        protected Dispatcher Owner { get; set; }
        public ISCLogger LoggingService { get; set; }

        protected static bool InDesignMode
        {
            get
            {

                // At run time the default of IsInDesignModeProperty is false. A designer overrides
                // that default metadata, which makes this property true there.
                return (bool)ComponentModel.DependencyPropertyDescriptor.FromProperty(ComponentModel.DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }

        #region PropertyChanged

        private event ComponentModel.PropertyChangedEventHandler _PropertyChanged;
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on the instance, so concurrent adds and removes of handlers
            // cannot lose a subscription.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _PropertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _PropertyChanged -= value; }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            var propertyChanged = _PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the field, or always when
        /// <paramref name="forceNotify"/> is set. Returns whether the field changed.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, bool forceNotify = false, [CallerMemberName] string propertyName = null)
        {
            bool changed = !System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value);
            // The field is assigned even when the values are equal, so a distinct but Equals-equal
            // instance still replaces the old one, without any notification.
            field = value;
            if (changed || forceNotify)
                OnPropertyChanged(propertyName);
            return changed;
        }
        #endregion

        public enum ViewState
        {
            NotActive,
            Active,
            Busy,
            Error
        }
    }
}
