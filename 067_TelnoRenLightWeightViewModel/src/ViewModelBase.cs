/*
 * Base for view models that routes property-change notification through one helper object instead
 * of a plain event field. Subscriptions to PropertyChanged are added to and removed from that
 * helper, and SetValue and RaisePropertyChanged both pass the sender and the field or name to it.
 * The constructor records the dispatcher of the creating thread as Owner.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using TelnoRen.Services.Logging;
using ActiveSharp.PropertyMapping;

namespace TelnoRen.LightWeightViewModel
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		private readonly PropertyChangeHelper _propertyChangeHelper = new PropertyChangeHelper();

		public enum ViewState
		{
			NotActive = 0,
			Active = 1,
			Busy = 2,
			Error = 3
		}

		protected ViewModelBase()
		{
			Owner = Dispatcher.CurrentDispatcher;
		}


		protected Dispatcher Owner { get; set; }

		public ISCLogger LoggingService { get; set; }

		protected static bool InDesignMode
		{
			// Reads the default value of the design-mode property's metadata for DependencyObject,
			// so no element instance is needed.
			get { return (bool) DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof (DependencyObject)).Metadata.DefaultValue; }
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			if (_propertyChangeHelper != null)
				_propertyChangeHelper.NotifyPropertyChanged(this, propertyName);
		}

		public virtual void RaisePropertyChanged(object sender, string propertyName)
		{
			_propertyChangeHelper.NotifyPropertyChanged(sender, propertyName);
		}

		public virtual event PropertyChangedEventHandler PropertyChanged
		{
			add { _propertyChangeHelper.Add(value); }
			remove { _propertyChangeHelper.Remove(value); }
		}


		protected virtual void SetValue<T>(ref T field, T value)
		{
			_propertyChangeHelper.SetValue(this, ref field, value);
		}
	}
}
