namespace VelraTro.Security.Model
{
    /// <summary>
    /// Kinds of device.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// An electrical power box.
        /// </summary>
        PowerSwitch
    }
}
