using System;
using System.Collections.Generic;

namespace VelraTro
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True for null, the type's default and an empty array.
        /// </summary>
        public static bool IsEmpty<T>(this T value)
            => EqualityComparer<T>.Default.Equals(value, default(T)) || value is Array { Length: 0 };

        /// <summary>
        /// Rounds to whole units, e.g. seconds.
        /// </summary>
        public static long ToLong(this double value)
            => Convert.ToInt64(value);
    }
}
