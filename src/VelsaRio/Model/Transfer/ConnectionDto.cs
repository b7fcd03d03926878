/*
 * Bundles everything the server reports to a call center client about one mobile connection into a
 * single serializable object: identifier, arrival time, state, priority, personal and emergency
 * details, location and device histories, attached call center clients, measurement instruments
 * and text messages. The constructor starts every list empty rather than null, so a new result can
 * be filled by adding items, and empty collections are sent where nothing was added. Single-valued
 * parts such as PersonalInformation and EmergencyType stay null until they are set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Connection data container, sent as result of a connection state query to the 
    /// Call Center client across WCF channels. Bundles all connection information
    /// and provides a serializable model for transmissions.
    /// </summary>
    [DataContract]
    public class ConnectionDto
    {
        /// <summary>
        /// Connection identifier used throughout all other API messsages,
        /// can be used by a call center client to retrieve further connection information.
        /// </summary>
        [DataMember]
        public string ConnectionGuid { get; set; }
        /// <summary>
        /// Arrival time of the connection at the server
        /// </summary>
        [DataMember]
        public DateTime ArrivalTime { get; set; }
        /// <summary>
        /// Client has marked its connection to the server as formally gone (sent a disconnect-type statement).
        /// </summary>
        [DataMember]
        public bool clientDisconnected { get; set; }

        /// <summary>
        /// Main connection state, determines which operations are currently available.
        /// </summary>
        [DataMember]
        public ConnectionStateDto ConnectionState { get; set; }

        /// <summary>
        /// Personal information of connected person. Only available if the person has entered information.
        /// </summary>
        [DataMember]
        public PersonalInformationDto PersonalInformation { get; set; }

        /// <summary>
        /// Priority of the connection as automatically estimated by the server.
        /// </summary>
        [DataMember]
        public ConnectionPriorityDto ConnectionPriority { get; set; }

        /// <summary>
        /// Emergency type as requested by the person connecting.
        /// </summary>
        [DataMember]
        public EmergencyTypeDto EmergencyType { get; set; }

        /// <summary>
        /// Location history of the client as provided by it, consists of a list of location tuples.
        /// </summary>
        [DataMember]
        public List<LocationInformationDto> LocationInformation { get; set; }

        /// <summary>
        /// Mobile device information history of the client as provided by it, consists of a list of mobile device tuples.
        /// </summary>
        [DataMember]
        public List<MobileDeviceInformationDto> MobileDeviceInformation { get; set; }

        /// <summary>
        /// IDs of call center clients attached to the connection.
        /// If there are no attached call center clients, an empty list is transmitted.
        /// </summary>
        [DataMember]
        public List<CallCenterConnectionDto> AttachedCallCenterConnections { get; set; }

        /// <summary>
        /// True if the client does not want to receive any sound packets.
        /// </summary>
        [DataMember]
        public bool RequestedNoSound { get; set; }

        /// <summary>
        /// List of attached measurement instruments that produce endless numerical streams.
        /// </summary>
        [DataMember]
        public List<MeasurementInstrumentDto> MeasurementInstruments { get; set; }
        
        /// <summary>
        /// List of text messages ordered by date and containing the GUID of the message originator.
        /// </summary>
        [DataMember]
        public List<TextMessageDto> TextMessages { get; set; }

        /// <summary>
        /// Create an initially empty result set object.
        /// </summary>
        public ConnectionDto()
        {
            // Creating the lists here lets callers append history entries without null checks; a
            // connection with no locations still sends an empty list.
            this.LocationInformation = new List<LocationInformationDto>();
            // The device information history starts empty in the same way.
            this.MobileDeviceInformation = new List<MobileDeviceInformationDto>();
            // This is what makes the documented empty-list transmission hold for connections with
            // no attached call center clients.
            this.AttachedCallCenterConnections = new List<CallCenterConnectionDto>();
            // Instruments and messages get the same treatment, so none of the five collections is
            // null on a new object.
            MeasurementInstruments = new List<MeasurementInstrumentDto>();
            // The list is not sorted here; any date order described for it depends on the order in
            // which entries are added.
            TextMessages = new List<TextMessageDto>();
        }

    }
}
