/*
 * Reflection helpers that find the most derived class shared by a set of objects and copy them
 * into a List<T> of that class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MelraLin.WpfFramework.DragDrop.Utilities
{
    public class TypeUtilities
    {
        public static IEnumerable CreateDynamicallyTypedList(IEnumerable source)
        {
            // The source is enumerated twice, here and in the loop below, and every item must be
            // non-null because GetType is called on each one.
            var type = GetCommonBaseClass(source);
            // For example, two strings give List<string>, a string and an int give List<object>,
            // and an empty source gives List<object>.
            var list = typeof(List<>).MakeGenericType(new[] { type });

            var add = list.GetMethod("Add");
            var result = list.GetConstructor(Type.EmptyTypes).Invoke(null);

            foreach (var item in source)
            {
                add.Invoke(result, new[] { item });
            }

            return (IEnumerable)result;
        }

        public static Type GetCommonBaseClass(IEnumerable e)
        {
            return GetCommonBaseClass(e.Cast<object>()
                                .Select(o => o.GetType())
                                .ToArray());
        }

        public static Type GetCommonBaseClass(Type[] types)
        {
            if (types.Length == 0)
            {
                return typeof(object);
            }

            Type ret = types[0];
            for (var i = 1; i < types.Length; ++i)
            {
                // The result only widens. An ancestor of the current result replaces it; otherwise
                // the result climbs its BaseType chain until it accepts the new type. For [string,
                // int], string rises to object.
                if (!types[i].IsAssignableFrom(ret))
                {
                    while (!ret.IsAssignableFrom(types[i]))
                    {
                        ret = ret.BaseType;
                    }
                }
                else
                {
                    ret = types[i];

                }
            }

            return ret;
        }
    }
}
