using System;

namespace VelraTro.Security.Model
{
    /// <summary>
    /// One power reading of a box.
    /// </summary>
    public class PowerItem
    {
        /// <summary>
        /// The box channel.
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// The time the device reported.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Total active power (W).
        /// </summary>
        public decimal Power { get; set; }

        /// <summary>
        /// Leakage current (A).
        /// </summary>
        public decimal ALeakCurrent { get; set; }

        /// <summary>
        /// Box temperature (°C).
        /// </summary>
        public decimal BoxTemperature { get; set; }

        /// <summary>
        /// Phase A temperature (°C).
        /// </summary>
        public decimal ATemperature { get; set; }

        /// <summary>
        /// Phase B temperature (°C).
        /// </summary>
        public decimal BTemperature { get; set; }

        /// <summary>
        /// Phase C temperature (°C).
        /// </summary>
        public decimal CTemperature { get; set; }

        /// <summary>
        /// Neutral temperature (°C).
        /// </summary>
        public decimal NTemperature { get; set; }

        /// <summary>
        /// Phase A current (A).
        /// </summary>
        public decimal ACurrent { get; set; }

        /// <summary>
        /// Phase B current (A).
        /// </summary>
        public decimal BCurrent { get; set; }

        /// <summary>
        /// Phase C current (A).
        /// </summary>
        public decimal CCurrent { get; set; }
    }
}
