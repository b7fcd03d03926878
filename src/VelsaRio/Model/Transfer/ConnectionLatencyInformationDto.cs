using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Connection latency test information containing all test results collected by the server in a single object
    /// Container class with serialization information
    /// </summary>
    [DataContract]
    public class ConnectionLatencyInformationDto
    {
        /// <summary>
        /// List of all roundtrip measurements in miliseconds. Length is determined by the
        /// numberOfTests member.
        /// </summary>
        [DataMember]
        public long[] roundtripTimeMs { get; set; }

        /// <summary>
        /// Test packet size of the uplink speed test in bytes
        /// </summary>
        [DataMember]
        public int uplinkTestPacketBytes { get; set; }

        /// <summary>
        /// Test packet size of the downlink speed test in bytes
        /// </summary>
        [DataMember]
        public int downlinkTestPacketBytes { get; set; }

        /// <summary>
        /// Estimated uplink speed in megabytes per second
        /// </summary>
        [DataMember]
        public double uplinkSpeedEstimateMbPerSecond { get; set; }

        /// <summary>
        /// Estimated downlink speed in megabytes per second
        /// </summary>
        [DataMember]
        public double downlinkSpeedEstimateMbPerSecond { get; set; }

        /// <summary>
        /// Number of tests performed. If this is 1, only standard ping results are available.
        /// </summary>
        [DataMember]
        public int numberOfTests { get; set; }

        /// <summary>
        /// Smallest test packet size in bytes
        /// </summary>
        [DataMember]
        public int smallTestPacketSizeBytes { get; set; }

        /// <summary>
        /// Largest test packet size in bytes
        /// </summary>
        [DataMember]
        public int bigTestPacketSizeBytes { get; set; }
    }
}
