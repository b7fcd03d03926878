using AutoMapper;
using VelsaRio.Services;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using VelsaRio.Model.Transfer;
using VelsaRio.Model.Business;

namespace VelsaRio.Controllers
{
    /// <summary>
    /// Controller that responsible for the connection between a mobile client and the broker server.
    /// Receives data from mobile clients, and sends commands to them.
    /// </summary>
    public class MobileClientController : IMobileClientMethods
    {
        /// <summary>
        /// The instance is built on first access to Instance, not at type load, so the hub context
        /// and the other controllers are only requested once the application is running; Lazy also
        /// makes that first construction thread-safe.
        /// </summary>
        private static readonly Lazy<MobileClientController> instance = new Lazy<MobileClientController>(() => new MobileClientController());

        /// <summary>
        /// Gets the singleton MobileClientController instance.
        /// </summary>
        public static MobileClientController Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Outgoing calls go through the hub context's client set, addressed by transport id,
        /// rather than through a hub instance, because hub instances exist only for the duration of
        /// one incoming call.
        /// </summary>
        private IHubConnectionContext clients;
        private ConnectionController connectionController;
        private DataTransferController dataTransferController;

        private MobileClientController(IHubConnectionContext clients)
        {
            this.clients = clients;
        }

        /// <summary>
        /// The parameterless constructor chains to the one that stores the hub clients, then
        /// fetches the two controller singletons; the one-argument constructor alone leaves both
        /// controller fields null, so any Client* method called on an instance built that way would
        /// throw.
        /// </summary>
        private MobileClientController() : this(GlobalHost.ConnectionManager.GetHubContext<SignalRMobileHub>().Clients)
        {
            connectionController = ConnectionController.Instance;
            dataTransferController = DataTransferController.Instance;
        }

        /// <summary>
        /// Returns whatever the connection controller hands back for the new transport; callers use
        /// that string as the guid in every later Client* call.
        /// </summary>
        public string ClientConnected(string transportId)
        {
            return connectionController.MobileClientConnected(transportId);
        }

        /// <summary>
        /// A reconnect supplies both the earlier guid and the new transport id so the connection
        /// controller can rebind the existing connection to the new transport.
        /// </summary>
        public void ClientReconnected(string guid, string transportId)
        {
            connectionController.MobileClientReconnected(guid, transportId);
        }

        /// <summary>
        /// Disconnect is keyed by guid only; the transport id is no longer needed at this point.
        /// </summary>
        public void ClientDisconnected(string guid)
        {
            connectionController.MobileClientDisconnected(guid);
        }

        /// <summary>
        /// Sends a request for current location update to a mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void RequestLocationUpdate(string transportId)
        {
            // Fire-and-forget: the request is sent dynamically to the single transport, and the
            // answer arrives later as a separate ClientUpdatedLocation call, not as a return
            // value.
            clients.Client(transportId).RequestLocationUpdate();
        }

        /// <summary>
        /// Sends a request for device information from the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void RequestDeviceInfo(string transportId)
        {
            clients.Client(transportId).RequestDeviceInfo();
        }

        /// <summary>
        /// Sends a request to the mobile client to update its current connection priority level on the basis of authentification of the client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id.</param>
        /// <param name="status">The authentification status of the client.</param>
        public void UpdateConnectionStatus(string transportId, ConnectionStateDto status)
        {
            // The Connection model calls this whenever its state changes, so every state update
            // reaches the client without further code here.
            clients.Client(transportId).UpdateConnectionStatus(status);
        }

        /// <summary>
        /// Request calling personal information from the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void RequestUserInfo(string transportId)
        {
            clients.Client(transportId).RequestUserInfo();
        }

        /// <summary>
        /// Request mediacl information from the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void RequestMedicalInfo(string transportId)
        {
            clients.Client(transportId).RequestMedicalInfo();
        }

        /// <summary>
        /// Requests the user to display the user location selection activity.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void DisplayUserLocationMap(string transportId)
        {
            clients.Client(transportId).DisplayUserLocationMap();
        }

        /// <summary>
        /// Request the user to close the user location selection activity.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void CloseUserLocationMap(string transportId)
        {
            clients.Client(transportId).CloseUserLocationMap();
        }

        /// <summary>
        /// Requests the user to display the list of available measurement instruments.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        public void GetInstrumentList(string transportId)
        {
            clients.Client(transportId).GetInstrumentList();
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its location.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="location">The location of the given mobile device.</param>
        public void ClientUpdatedLocation(string guid, LocationInformationDto location)
        {
            connectionController.MobileClientUpdatedLocation(guid, location);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its mobile device information.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="deviceInfo">Mobile device information for the given device</param>
        public void ClientUpdatedDeviceInfo(string guid, MobileDeviceInformationDto deviceInfo)
        {
            connectionController.MobileClientUpdatedMobileDeviceInfo(guid, deviceInfo);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its personal information.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="userlInfo">Personal information for the given device.</param>
        public void ClientUpdatedPersonalInfo(string guid, PersonalInformationDto userlInfo)
        {
            connectionController.MobileClientUpdatedPersonalInfo(guid, userlInfo);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its priority level.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="priority">Priority level of this connection.</param>
        public void ClientUpdatedConnectionPriority(string guid, ConnectionPriorityDto priority)
        {
            connectionController.MobileClientUpdatedConnectionPriority(guid, priority);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its request type.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="emergencyType">Emergency type requested by the given device</param>
        public void ClientUpdatedRequestType(string guid, EmergencyTypeDto emergencyType)
        {
            connectionController.MobileClientUpdatedEmergencyType(guid, emergencyType);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its medical information.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="medicalInfo">Medical information about the mobile device.</param>
        public void ClientUpdatedMedicalinfo(string guid, MedicalInformationDto medicalInfo)
        {
            connectionController.MobileClientUpdatedMedicalInfo(guid, medicalInfo);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its related
        /// settings for cooperating.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="noSound">True if sound transfer is unsupported in the moment.</param>
        public void ClientUpdatedNoSoundStatus(string guid, bool noSound)
        {
            connectionController.MobileClientUpdatedNoSoundStatus(guid, noSound);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has updated its measurement
        /// instrument list. The whole list gets overriden.
        /// </summary>
        /// <param name="guid">ID of the update mobile device</param>
        /// <param name="instruments">List of available measurement instruments.</param>
        public void ClientUpdatedInstrumentList(string guid, List<MeasurementInstrumentDto> instruments)
        {
            // The connection controller is expected to replace the stored instrument list as a
            // whole, so the client must send the full set each time, not a delta.
            connectionController.MobileClientUpdatedInstrumentList(guid, instruments);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has uploaded
        /// captured media data.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="mediaInfo">Media information of the uploaded media.</param>
        /// <param name="mediaData">Media itself.</param>
        public void ClientUploadedMediaData(string guid, MediaInformationDto mediaInfo, byte[] mediaData)
        {
            // Media and measurement uploads go to the data transfer controller instead of the
            // connection controller, so their byte payloads stay out of the connection model.
            dataTransferController.PublishMobileClientAudioVideo(guid, mediaInfo, mediaData);
        }

        /// <summary>
        /// Notifies the connection controller that a mobile device has uploaded
        /// captured measurement data.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <param name="instrument">Instrument's stored settings.</param>
        /// <param name="measurementData">Measurement itself.</param>
        public void ClientUploadedMeasurementData(string guid, MeasurementInstrumentDto instrument, byte[] measurementData)
        {
            dataTransferController.PublishMobileClientInstrumentData(guid, instrument, measurementData);
        }

        /// <summary>
        /// Request media streaming upstream from the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        /// <param name="mediaCofiguration">Configuration of the media codec parameters</param>
        public void RequestMediaUpstreaming(string transportId, MediaConfigurationDto mediaCofiguration)
        {
            // Outgoing requests like this one never check whether the transport is still
            // connected; delivery depends on SignalR and the transport id alone.
            clients.Client(transportId).RequestMediaUpstreaming(mediaCofiguration);
        }

        /// <summary>
        /// Request media streaming downstream from the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id</param>
        /// <param name="mediaUrl">Url of the broker providing the media</param>
        public void RequestMediaDownstreaming(string transportId, string mediaUrl)
        {
            clients.Client(transportId).RequestMediaDownstreaming(mediaUrl);
        }

        /// <summary>
        /// Request measurement start from the mobile client.
        /// </summary>
        /// <param name="transportId">Transport Id of the mobile client</param>
        /// <param name="instrument">Instrument information need for connection and measurement</param>
        public void RequestStartMeasurement(string transportId, MeasurementInstrumentDto instrument)
        {
            clients.Client(transportId).RequestStartMeasurement(instrument);
        }

        /// <summary>
        /// Request measurement stop from the mobile client.
        /// </summary>
        /// <param name="transportId">Transport Id of the mobile client</param>
        /// <param name="instrument">Instrument information needed for disconnection</param>
        public void RequestStopMeasurement(string transportId, MeasurementInstrumentDto instrument)
        {
            clients.Client(transportId).RequestStopMeasurement(instrument);
        }

        /// <summary>
        /// Notifies the connection controller about a new text message sent by the mobile client.
        /// </summary>
        /// <param name="guid">ID of the update mobile device.</param>
        /// <param name="textMessage">Text message sent to the connection controller.</param>
        public void ClientSentTextMessage(string guid, TextMessageDto textMessage)
        {
            connectionController.MobileClientSentTextMessage(guid, textMessage);
        }

        /// <summary>
        /// Sends an incoming text message to the mobile client.
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id.</param>
        /// <param name="textMessage">Text message sent to the mobile client.</param>
        public void IncomingTextMessage(string transportId, TextMessageDto textMessage)
        {
            clients.Client(transportId).IncomingTextMessage(textMessage);
        }

        /// <summary>
        /// Request client connection latency information. Answer is in the form of: <see cref="ClientUpdatedConnectionLatencyInfo(string, ConnectionLatencyInformationDto)"/>
        /// </summary>
        /// <param name="transportId">Id of the transport, incoming and outgoing messaged are wired on this id.</param>
        public void RequestConnectionLatencyInfo(string transportId)
        {
            // This request and ClientUpdatedConnectionLatencyInfo form one round trip: request out
            // by transport id, reply in by guid.
            clients.Client(transportId).RequestConnectionLatencyInfo();
        }

        /// <summary>
        /// Notifies the connection controller that the client has sent connection latency information.
        /// </summary>
        /// <param name="guid">ID of the update mobile device.</param>
        /// <param name="latencyInfo">Information regarding client-server connection</param>
        public void ClientUpdatedConnectionLatencyInfo(string guid, ConnectionLatencyInformationDto latencyInfo)
        {
            connectionController.MobileClientUpdatedConnectionLatencyInfo(guid, latencyInfo);
        }

        /// <summary>
        /// Gets the latest media segment, which the connectionController last published to the mobile client feed.
        /// </summary>
        /// <param name="guid">ID of the mobile client.</param>
        /// <returns>Audio-video container</returns>
        public AudioVideoContainerDto ClientGetMediaSegment(string guid)
        {
            // The returned segment comes from the per-client publish queue; whatever happens when
            // that queue is empty is decided by the data transfer controller.
            return dataTransferController.MobileClientGetAudioVideoFromPublishQueue(guid);
        }
    }
}
