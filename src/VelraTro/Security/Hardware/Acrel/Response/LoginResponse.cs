/*
 * Power-up login message from a gateway, adding the firmware version from ver and the SIM number
 * from ccid to the shared fields; Type defaults to login.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.Acrel.Response
{
    /// <summary>
    /// 设备上电认证
    /// </summary>
    public class LoginResponse : BaseResponse
    {
        public LoginResponse() : base()
        {
            Type = "login";
        }

        /// <summary>
        /// 固件版本号
        /// </summary>
        [JsonProperty("ver")]
        public virtual string Version { get; set; }

        /// <summary>
        /// 物联SIM卡号
        /// </summary>
        [JsonProperty("ccid")]
        public virtual string SimNo { get; set; }
    }
}
