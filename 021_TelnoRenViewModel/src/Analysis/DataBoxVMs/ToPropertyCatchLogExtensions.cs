using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// ToProperty that logs an error of the source and then keeps the property's last value, instead
/// of letting the error reach ReactiveUI's exception handler.
/// </summary>
internal static class ToPropertyCatchLogExtensions
{
    public static ObservableAsPropertyHelper<TRet> ToPropertyCatchLog<TObj, TRet>(
        this IObservable<TRet> source, TObj target, Expression<Func<TObj, TRet>> property)
        where TObj : class, IReactiveObject
    {
        return source
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, $"Error in the source of {typeof(TObj).Name}.{(property.Body as MemberExpression)?.Member.Name}");
                return Observable.Empty<TRet>();
            })
            .ToProperty(target, property);
    }
}
