using System;

namespace VelraTro.Security.Hardware
{
    /// <summary>
    /// Names the hardware producer that a service handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareProducerAttribute : Attribute
    {
        /// <summary>
        /// Keeps the producer.
        /// </summary>
        public HardwareProducerAttribute(string producer)
        {
            Producer = producer;
        }

        /// <summary>
        /// The hardware producer.
        /// </summary>
        public string Producer { get; }
    }
}
