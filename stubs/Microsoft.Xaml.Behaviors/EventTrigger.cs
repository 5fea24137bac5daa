// Stand-in for Microsoft.Xaml.Behaviors.Wpf: runs its actions when the named event of its element is raised.
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The library's EventTrigger can also listen on another object named by SourceName or
    /// SourceObject; this one listens only on the element it is attached to.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded", OnEventNameChanged));

        private EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            Subscribe(EventName);
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null)
                return;
            trigger.Unsubscribe();
            trigger.Subscribe((string)e.NewValue);
        }

        private void Subscribe(string eventName)
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(eventName))
                return;
            EventInfo info = AssociatedObject.GetType().GetEvent(eventName);
            if (info == null)
                throw new ArgumentException("Cannot find an event named " + eventName + " on type " + AssociatedObject.GetType().Name + ".");
            MethodInfo method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(info.EventHandlerType, this, method);
            info.AddEventHandler(AssociatedObject, _handler);
            _event = info;
        }

        private void Unsubscribe()
        {
            if (_event != null && AssociatedObject != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
