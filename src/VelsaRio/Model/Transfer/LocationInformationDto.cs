using System;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Basic information about a device's location for a specific time, DTO enabling serialization
    /// through the WCF layers.
    /// </summary>
    [DataContract]
    public class LocationInformationDto
    {
        /// <summary>
        /// Type of location information. Determines whether the location is acquired through WiFi
        /// or by more accurate means such as GPS.
        /// </summary>
        [DataMember]
        public LocationTypeDto LocationType { get; set; }

        /// <summary>
        /// Latitude coordinate in decimal format.
        /// </summary>
        [DataMember]
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude coordinate in decimal format.
        /// </summary>
        [DataMember]
        public double Longitude { get; set; }

        /// <summary>
        /// Time of aquisition of the location coordinates.
        /// </summary>
        [DataMember]
        public DateTimeOffset AcquisitionTime { get; set; }

        /// <summary>
        /// Accuracy deviation of the coordinate; measured in meters. Decisive factor
        /// on acquisition quality. Typically, GPS is more precise than WiFi geolocation,
        /// but WiFi locations can more easily be granted.
        /// </summary>
        [DataMember]
        public double AccuracyMeters { get; set; }
    }
}
