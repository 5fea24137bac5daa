// Stand-in for ReactiveUI.Fody: ToPropertyEx, which feeds an [ObservableAsProperty] property from
// an observable. With no weaver to rewrite the getter, each value is written into the property's
// compiler-made backing field and the change is announced through ReactiveUI's
// ObservableAsPropertyHelper, so bindings see the new value.
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Makes <paramref name="property"/> (a get-only auto-property of <paramref name="source"/>)
        /// follow <paramref name="item"/>. Dispose the returned helper to stop following.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this IObservable<TRet> item,
            TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default,
            bool deferSubscription = false,
            IScheduler scheduler = null)
            where TObj : ReactiveObject
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (property == null) throw new ArgumentNullException(nameof(property));

            var propertyInfo = (property.Body as MemberExpression)?.Member as PropertyInfo
                               ?? throw new ArgumentException("The expression must name a property of the source.", nameof(property));
            var backingField = FindBackingField(source.GetType(), propertyInfo.Name)
                               ?? throw new InvalidOperationException(
                                   $"{propertyInfo.DeclaringType?.Name}.{propertyInfo.Name} must be a get-only auto-property to be fed by ToPropertyEx.");

            backingField.SetValue(source, initialValue);

            return item
                .Do(value => backingField.SetValue(source, value))
                .ToProperty(source, propertyInfo.Name, initialValue, deferSubscription, scheduler);
        }

        private static FieldInfo FindBackingField(Type type, string propertyName)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField($"<{propertyName}>k__BackingField",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }

            return null;
        }
    }
}
