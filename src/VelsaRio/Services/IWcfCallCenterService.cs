using VelsaRio.Model.Transfer;
using VelsaRio.Services.Exceptions;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace VelsaRio.Services
{
    /// <summary>
    /// The call center service is used by call center clients for communicating with
    /// the Teltavo Webadmin.
    /// </summary>
    [ServiceContract(
        SessionMode = SessionMode.Required, 
        CallbackContract = typeof(IWcfCallCenterCallback))]
    public interface IWcfCallCenterService
    {
        /// <summary>
        /// Connects a call center agent with his / her credentials and the list of transfer destinations
        /// </summary>
        /// <param name="credentials">The login credentials and list of transfer destinations</param>
        /// <returns>Information about the issued call center transfer token</returns>
        [OperationContract]
        CallCenterConnectionDto Connect(UserCredentialsDto credentials);

        /// <summary>
        /// Re-connects a call center agent after a short connection problem
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        void Reconnect(CallCenterConnectionDto user);

        /// <summary>
        /// Disconnects a call center agent
        /// </summary>
        /// <param name="user">User with valid Guid account</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        void Disconnect(CallCenterConnectionDto user);

        /// <summary>
        /// Gets all active connections
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <returns>List of exsiting connections</returns>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        List<ConnectionDto> GetActiveConnections(CallCenterConnectionDto user);

        /// <summary>
        /// Opens a connection for processing
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection that should be processed</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void OpenConnectionForProcessing(CallCenterConnectionDto user, ConnectionDto connection);

        /// <summary>
        /// Transfers a connection to one or multiple call center agents
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="targetCallCenterConnections">List of call center agents that the connection should be transfered to</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void TransferConnection(CallCenterConnectionDto user, List<CallCenterConnectionDto> targetCallCenterConnections);

        /// <summary>
        /// Sets the priority of a connection
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection that should be escalated / de-escalated</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void SetConnectionPriority(CallCenterConnectionDto user, ConnectionDto connection);

        /// <summary>
        /// Moves a connection to non priority hold (will be closed when no other connection exists for >= PriorityHoldDuration)
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void MoveConnectionToHold(CallCenterConnectionDto user, ConnectionDto connection);

        /// <summary>
        /// Marks a connection as processed (this will close it)
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void MarkProcessedCloseConnection(CallCenterConnectionDto user, ConnectionDto connection);

        /// <summary>
        /// Requests a remote action
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        /// <param name="action">Remote action</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void RequestRemoteAction(CallCenterConnectionDto user, ConnectionDto connection, RemoteActionDto action);

        /// <summary>
        /// Requests mobile client to send uptream audio-video stream in RealtimeTransport container
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        /// <param name="mediaConfiguration">Desired media configuration (max: VideoWidth x VideoHeight x FramesPerSecond, AudioSampleRate x AudioChannels x AudioBits)</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void RequestMediaUpstreaming(CallCenterConnectionDto user, ConnectionDto connection, MediaConfigurationDto mediaConfiguration);

        /// <summary>
        /// Requests web server to start a downstream from a media URL
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        /// <param name="mediaUrl">absolute URL to the media</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void RequestMediaDownstreaming(CallCenterConnectionDto user, ConnectionDto connection, string mediaUrl);

        /// <summary>
        /// Requests mobile client to start measurements using the attached device
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        /// <param name="measurementDevice">Device and measurement parameters</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void RequestStartMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice);

        /// <summary>
        /// Requests mobile client to stop measurements using the attached device
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        /// <param name="measurementDevice">Device and measurement parameters</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void RequestStopMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice);

        /// <summary>
        /// Sends a text message via push to a mobile device
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="connection">Connection</param>
        [OperationContract]
        [FaultContract(typeof(ConnectionFault))]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        void SendTextMessage(CallCenterConnectionDto user, ConnectionDto connection, TextMessageDto textMessage);

        /// <summary>
        /// Sends downstream media for the specified connection and media type
        /// </summary>
        /// <param name="user">User with valid Guid and AccessToken</param>
        /// <param name="mediaInfo">Media description</param>
        /// <param name="mediaData">Media data</param>
        [OperationContract]
        [FaultContract(typeof(ParameterFault))]
        [FaultContract(typeof(TargetStateFault))]
        bool UploadMediaSegment(CallCenterConnectionDto user, MediaInformationDto mediaInfo, byte[] mediaData);

        /// <summary>
        /// Ping
        /// </summary>
        [OperationContract]
        int Ping(int pingSequence);
    }
}
