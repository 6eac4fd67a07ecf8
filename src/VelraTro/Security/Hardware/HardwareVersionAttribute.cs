using System;

namespace VelraTro.Security.Hardware
{
    /// <summary>
    /// Names the hardware version that a service handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareVersionAttribute : Attribute
    {
        /// <summary>
        /// Keeps the version.
        /// </summary>
        public HardwareVersionAttribute(string version)
        {
            Version = version;
        }

        /// <summary>
        /// The hardware version.
        /// </summary>
        public string Version { get; }
    }
}
