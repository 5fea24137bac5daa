/*
 * Static holder for the application's root view model, with a change event for code that follows
 * it. Creating a locator instance records whether the code runs in the WPF designer. From then on,
 * the getter returns null in the designer.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TelnoRen.ViewModel.Interfaces
{
    public class ViewModelLocator
    {
        private static readonly object SyncRoot = new object();

        private static bool _inDesignMode;

        public ViewModelLocator()
        {
            // Reading the default value in the metadata of IsInDesignModeProperty is a common WPF
            // way to detect the designer when no element is at hand.
            _inDesignMode =
                (bool)
                DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject))
                    .Metadata.DefaultValue;
        }

        private static ITelnoRenVM _viewModel;

        public static ITelnoRenVM ViewModel
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_inDesignMode)
                        return null;
                    return _viewModel;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    _viewModel = value;
                }

                // The event fires outside the lock and passes the new value, even when that value
                // equals the old one.
                if (ViewModelChanged != null) ViewModelChanged(value);
            }
        }

        public static event Action<ITelnoRenVM> ViewModelChanged;
    }
}
