using System;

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
    }
}
