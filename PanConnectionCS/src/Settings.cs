using System;

namespace PanConnectionCS
{
    /// <summary>
    /// What a run works on.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The device's name as Devices and Printers shows it.
        /// </summary>
        public String DeviceName { get; set; }
    }
}
