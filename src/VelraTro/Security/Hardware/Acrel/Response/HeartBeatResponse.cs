/*
 * Heartbeat message from a gateway carrying only the shared fields; Type defaults to heart.
 */
namespace VelraTro.Security.Hardware.Acrel.Response
{
    /// <summary>
    /// 心跳包
    /// </summary>
    public class HeartBeatResponse : BaseResponse
    {
        public HeartBeatResponse() : base()
        {
            Type = "heart";
        }
    }
}
