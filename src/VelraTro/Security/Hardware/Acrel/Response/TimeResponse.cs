/*
 * Time message from a gateway, with country code and time zone text from the country and utc keys;
 * Type defaults to time.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.Acrel.Response
{
    /// <summary>
    /// 设备时间
    /// </summary>
    public class TimeResponse : BaseResponse
    {
        public TimeResponse() : base()
        {
            Type = "time";
        }

        /// <summary>
        /// 国家代码
        /// </summary>
        [JsonProperty("country")]
        public virtual string Country { get; set; }

        /// <summary>
        /// 国际时区
        /// </summary>
        [JsonProperty("utc")]
        public virtual string Utc { get; set; }
    }
}
