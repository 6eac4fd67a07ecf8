using Newtonsoft.Json;

namespace VelraTro.Json
{
    /// <summary>
    /// Shared JSON settings.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// Settings for message bodies; dates are written and read as the gateway sends them,
        /// e.g. "2026-12-13 10:00:00".
        /// </summary>
        public static readonly JsonSerializerSettings CacheSerializerSettings = new()
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss"
        };
    }
}
