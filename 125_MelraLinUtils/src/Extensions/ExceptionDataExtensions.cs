using System;
using System.Reflection;

namespace MelraLin.Utils.Extensions
{
    public static class ExceptionDataExtensions
    {
        /// <summary>
        /// Stores value's text in the exception's Data under name, as the string overload of
        /// AddData does; a name already present throws ArgumentException.
        /// </summary>
        public static Exception AddData(this Exception exception, object value, string name)
        {
            return exception.AddData(name, value?.ToString());
        }

        /// <summary>
        /// Stores additional data in the exception's Data, replacing entries of the same name: each
        /// public property of an object (e.g. an anonymous object) under its own name, a plain value
        /// (string, number, enum) under its type name. Null adds nothing.
        /// </summary>
        public static Exception AddData(this Exception exception, object value)
        {
            if (value == null)
                return exception;
            var type = value.GetType();
            if (value is string || type.IsPrimitive || type.IsEnum || value is decimal)
            {
                exception.Data[type.Name] = value.ToString();
                return exception;
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                    exception.Data[property.Name] = property.GetValue(value)?.ToString();
            }
            return exception;
        }
    }
}
