// Stand-in for the VelraTro platform: the object helpers that the driver calls.
using System.Collections;

namespace System
{
    public static class ObjectExtentions
    {
        public static T ChangeType<T>(this object value) => (T)Convert.ChangeType(value, typeof(T));

        public static bool HasVal(this object value) => value != null && !(value is ICollection collection && collection.Count == 0);

        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool Implemented<T>(this Type type) => typeof(T).IsAssignableFrom(type);
    }
}
