using System;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Entity providing descriptor of a measurement instrument attached to the mobile device.
    /// </summary>
    [DataContract]
    public class MeasurementInstrumentDto
    {
        /// <summary>
        /// Type of device. Automatically has some associated properties, override if necessary.
        /// </summary>
        [DataMember]
        public MeasurementInstrumentTypeDto DeviceType { get; set; }

        /// <summary>
        /// Unique identifier of the concrete device, can be empty if not available.
        /// </summary>
        [DataMember]
        public string DeviceIdentifier { get; set; }

        /// <summary>
        /// Device description provided to aid the human operator.
        /// </summary>
        [DataMember]
        public string DeviceDescription { get; set; }

        /// <summary>
        /// Length of the data header in bytes (can be 0 if no header). When a header is available, it
        /// shall remain static during the lifetime of the connection.
        /// </summary>
        [DataMember]
        public int DataHeaderLength { get; set; }

        /// <summary>
        /// Length of each data sample sent in bytes, constant for the lifetime of the connection.
        /// </summary>
        [DataMember]
        public int DataSampleSize { get; set; }

        /// <summary>
        /// Number of packed channels in the data sample.
        /// </summary>
        [DataMember]
        public int DataSampleChannels { get; set; }

        /// <summary>
        /// Number of samples per second of the measurement instruments.
        /// </summary>
        [DataMember]
        public int DataSamplesPerSecond { get; set; }

        /// <summary>
        /// Required if a binary header is sent to inform the server whether the header gets repeated in
        /// every packet. Typically, this is false.
        /// </summary>
        [DataMember]
        public bool HeaderRepeatsOnEveryPacket { get; set; }
    }
}
