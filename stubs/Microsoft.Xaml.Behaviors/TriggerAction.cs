// Stand-in for Microsoft.Xaml.Behaviors.Wpf: an action a trigger runs.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction : Freezable
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled", typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        internal void Detach()
        {
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// No type check on attach here: a mismatched element throws InvalidCastException when
    /// AssociatedObject is read, whereas the library's Attach rejects it.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
