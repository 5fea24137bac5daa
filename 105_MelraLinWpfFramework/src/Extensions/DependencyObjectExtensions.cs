/*
 * Turns changes of one dependency property on one object into an observable stream. Each
 * subscription attaches its own value-changed handler through the property descriptor, and
 * disposing the subscription detaches that same handler.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;

namespace MelraLin.WpfFramework.Extensions
{
    public static class DependencyObjectExtensions
    {
        public static IObservable<T> ToObservable<T>(this DependencyObject dependencyObject, DependencyProperty property)
        {
            return Observable
                .Create<T>(o =>
                {
                    var des = DependencyPropertyDescriptor.FromProperty(property, dependencyObject.GetType());
                    // The value is read again on every change, so nothing is emitted on subscribe;
                    // only later changes reach the observer.
                    EventHandler eh = (_, _) => o.OnNext((T)des.GetValue(dependencyObject));
                    des.AddValueChanged(dependencyObject, eh);
                    return () => des.RemoveValueChanged(dependencyObject, eh);
                });
        }
    }
}
