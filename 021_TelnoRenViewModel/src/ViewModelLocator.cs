/*
 * Keeps the application's TelnoRenVM in a static field shared by every locator instance and raises
 * ViewModelChanged on each assignment, even of the same value.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TelnoRen.ViewModel
{
    public class ViewModelLocator
    {
        private static bool _inDesignMode;
        private static TelnoRenVM _viewModel;

        public ViewModelLocator()
        {
            // In a designer this default metadata value reads true, at run time false; each new
            // instance overwrites the shared flag.
            _inDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
        }

        public static TelnoRenVM ViewModel
        {
            get
            {
                if (_viewModel == null && _inDesignMode)
                {
                    return null;
                }
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                if (ViewModelChanged != null)
                {
                    ViewModelChanged(value);
                }
            }
        }

        public static event Action<TelnoRenVM> ViewModelChanged;
    }
}
