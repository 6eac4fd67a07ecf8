namespace System
{
    /// <summary>
    /// Checks on values and types.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// True when the type implements or derives from T.
        /// </summary>
        public static bool Implemented<T>(this Type type)
            => typeof(T).IsAssignableFrom(type);

        /// <summary>
        /// False for null and for an empty or white-space string, else true.
        /// </summary>
        public static bool HasVal<T>(this T value)
            => value is string text ? !string.IsNullOrWhiteSpace(text) : value is not null;
    }
}
