/*
 * Base for view models. Raises PropertyChanged through SetValue only when a value really changes,
 * and reports whether the code runs inside the WPF designer.
 */
namespace TelnoRen.Applications.LogSender
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    public abstract class ViewModelBaseCopy : INotifyPropertyChanged
    {
        protected static bool InDesignMode
        {
            get
            {
                // Reads the default of the IsInDesignMode metadata, which the designer sets to
                // true; at run time it stays false.
                return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }
        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region SetValue

        protected void SetValue<T>(ref T field, string propertyName, T value)
        {
            // Equal values return early, so setting CanSend to true when it already is raises no
            // event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyName);
        }

        #endregion
    }
}
