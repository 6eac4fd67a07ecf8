using System;

namespace VelraTro.Security.Model
{
    /// <summary>
    /// Marks a device online at the time it reported.
    /// </summary>
    public class DeviceOnlineRequest
    {
        /// <summary>
        /// The device channel.
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// The time the device reported.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The kind of device.
        /// </summary>
        public DeviceType Type { get; set; }
    }
}
