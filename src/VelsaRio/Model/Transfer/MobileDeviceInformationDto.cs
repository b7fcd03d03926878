using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Container for mobile device information used for serialization.
    /// </summary>
    [DataContract]
    public class MobileDeviceInformationDto
    {
        /// <summary>
        /// Remaining charge of the device battery.
        /// </summary>
        [DataMember]
        public int RemainingChargePercent { get; set; }

        /// <summary>
        /// Remaining discharge time as estimated by the device's operation system.
        /// </summary>
        [DataMember]
        public int RemainingDischargeTime { get; set; }

        /// <summary>
        /// Mobile operator name of the device.
        /// </summary>
        [DataMember]
        public string CellularMobileOperator { get; set; }

        /// <summary>
        /// True if the mobile network connection is active for the given device.
        /// </summary>
        [DataMember]
        public bool NetworkAvailable { get; set; }

        /// <summary>
        /// Indicates whether cellular communication methods (mobile network) are enabled
        /// </summary>
        [DataMember]
        public bool CellularEnabled { get; set; }

        /// <summary>
        /// Indicates whether cellular roaming is enabled
        /// </summary>
        [DataMember]
        public bool RoamingEnabled { get; set; }

        /// <summary>
        /// Indicates whether WiFi is enabled
        /// </summary>
        [DataMember]
        public bool WiFiEnabled { get; set; }
    }
}
