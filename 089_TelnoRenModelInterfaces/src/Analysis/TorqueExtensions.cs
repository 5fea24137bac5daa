/*
 * Adds Sum overloads that add up torques, or torques selected from items, into one total. The
 * total starts from Torque.Zero, so an empty sequence yields zero.
 */
using System.Collections.Generic;
using System;

namespace TelnoRen.Model.Interfaces.Analysis;

public static class TorqueExtensions
{
    public static UnitsNet.Torque Sum<T>(this IEnumerable<T> e, Func<T, UnitsNet.Torque> select)
    {
        UnitsNet.Torque result = UnitsNet.Torque.Zero;
        foreach (T item in e)
        {
            result += select(item);
        }
        return result;
    }

    public static UnitsNet.Torque Sum(this IEnumerable<UnitsNet.Torque> e)
    {
        UnitsNet.Torque result = UnitsNet.Torque.Zero;
        foreach (UnitsNet.Torque item in e)
        {
            result += item;
        }
        return result;
    }
   
}
