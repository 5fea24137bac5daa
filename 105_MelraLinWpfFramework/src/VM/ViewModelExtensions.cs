using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace MelraLin.WpfFramework.VM;

/// <summary>
/// Reactive views of a view model's PropertyChanged notifications.
/// </summary>
public static class ViewModelExtensions
{
    /// <summary>
    /// Emits the property's value each time PropertyChanged names it (or names no property, which
    /// means "all changed"), starting with the current value unless <paramref name="beginWithCurrent"/>
    /// is false.
    /// </summary>
    public static IObservable<TProperty> ObservePropertyChanged<TSource, TProperty>(
        this TSource source, Expression<Func<TSource, TProperty>> property, bool beginWithCurrent = true)
        where TSource : INotifyPropertyChanged
    {
        ArgumentNullException.ThrowIfNull(source);
        var name = ((MemberExpression)property.Body).Member.Name;
        var getValue = property.Compile();

        var changes = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                h => source.PropertyChanged += h,
                h => source.PropertyChanged -= h)
            .Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) || e.EventArgs.PropertyName == name)
            .Select(_ => getValue(source));

        return beginWithCurrent ? Observable.Defer(() => Observable.Return(getValue(source))).Concat(changes) : changes;
    }
}
