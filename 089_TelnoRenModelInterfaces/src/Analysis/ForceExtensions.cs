/*
 * Max and Sum over sequences of UnitsNet Force values, either taken directly or picked out through
 * a selector, using the library's unit-aware comparison and addition.
 */
using System;
using System.Collections.Generic;

using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Interfaces.Analysis;

public static class ForceExtensions {
    public static Force Max<T>(this IEnumerable<T> e, Func<T, Force> select) {
        // Max reads the first element before looping, so an empty sequence throws instead of
        // returning a default; the using declaration disposes the enumerator.
        using var en = e.GetEnumerator();
        if (!en.MoveNext()) {
            throw new InvalidOperationException("Sequence contains no elements");
        }

        Force m = select(en.Current);
        while (en.MoveNext()) {
            Force f = select(en.Current);
            if (f > m) {
                m = f;
            }
        }

        return m;
    }

    public static Force Max(this IEnumerable<Force> e) {
        using var en = e.GetEnumerator();
        if (!en.MoveNext()) {
            throw new InvalidOperationException("Sequence contains no elements");
        }

        Force m = en.Current;
        while (en.MoveNext()) {
            if (en.Current > m) {
                m = en.Current;
            }
        }

        return m;
    }

    public static Force Sum<T>(this IEnumerable<T> e, Func<T, Force> select) {
        // Sum starts from Force.Zero, so an empty sequence returns zero rather than throwing.
        Force sum = Force.Zero;

        foreach (var element in e) {
            sum += select(element);
        }

        return sum;
    }

    public static Force Sum(this IEnumerable<Force> e) {
        Force sum = Force.Zero;

        foreach (var element in e) {
            sum += element;
        }

        return sum;
    }
}
