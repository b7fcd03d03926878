using VelsaRio.Model.Transfer;
using VelsaRio.Services.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

namespace VelsaRio.Services
{
    /// <summary>
    /// The mobile service is used by mobile clients for communicating with 
    /// the Teltavo Webadmin.
    /// </summary>
    [ServiceContract]
    public interface IWcfMobileService
    {
        /// <summary>
        /// Updates location info
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="location">Location information</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateLocation(string guid, LocationInformationDto location);

        /// <summary>
        /// Updates device info
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="deviceInfo">Device information</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateDeviceInfo(string guid, MobileDeviceInformationDto deviceInfo);

        /// <summary>
        /// Updates personal info
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="userInfo">User information</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdatePersonalInfo(string guid, PersonalInformationDto userInfo);

        /// <summary>
        /// Updates medical info
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="medicalInfo">Medical information</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateMedicalInfo(string guid, MedicalInformationDto medicalInfo);

        /// <summary>
        /// Updates connection priority flag
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="priority">Connection priority</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateConnectionPriority(string guid, ConnectionPriorityDto priority);

        /// <summary>
        /// Updates request type 
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="requestType">Emergency request type</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateRequestType(string guid, EmergencyTypeDto requestType);

        /// <summary>
        /// Toggles no sound flag
        /// </summary>
        /// <param name="guid">Mobile device guid</param>
        /// <param name="noSound">No sound flag</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void ToggleNoSound(string guid, bool noSound);

        /// <summary>
        /// Replaces the device's list of attached measurement instruments. Instruments named here
        /// are the ones call-centre start and stop measurement requests refer to.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateInstrumentList(string guid, List<MeasurementInstrumentDto> instruments);

        /// <summary>
        /// Uploads one upstream media segment for the connection identified by the device guid. The
        /// segment is described by mediaInfo, with its raw bytes in mediaData.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UploadMediaSegment(string guid, MediaInformationDto mediaInfo, byte[] mediaData);

        /// <summary>
        /// Polled by the mobile client for pending downstream media, since this contract has no
        /// callback channel for the server to push it. Declares no faults, so callers cannot expect
        /// a typed fault here.
        /// </summary>
        [OperationContract]
        AudioVideoContainerDto GetMediaSegment(string guid);

        /// <summary>
        /// Ping
        /// </summary>
        [OperationContract]
        int Ping(int pingSequence);

        /// <summary>
        /// Uploads raw readings from one instrument. The instrument argument tells the server which
        /// device and parameters the bytes belong to.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UploadMeasurementData(string guid, MeasurementInstrumentDto instrument, byte[] measurementData);

        /// <summary>
        /// Sends a text message from the mobile device into its connection, the counterpart of the
        /// call-centre SendTextMessage.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void SendTextMessage(string guid, TextMessageDto textMessage);

        /// <summary>
        /// Sends a test packet and returns a byte array, so the client can time a round trip with a
        /// payload of chosen size.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        byte[] SendTestPacket(string guid, byte[] testPacket);

        /// <summary>
        /// Reports measured connection latency for the device's connection.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        [FaultContract(typeof(ConnectionFault))]
        void UpdateConnectionLatencyInfo(string guid, ConnectionLatencyInformationDto latencyInfo);
    }
}
