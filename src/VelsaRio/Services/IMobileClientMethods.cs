/*
 * Declares the requests the server can send to a mobile client: location, device, personal and
 * medical information, showing or closing the location map, the instrument list, media up- and
 * downstreaming, starting and stopping measurements, text messages and latency information. Every
 * method takes a transportId, a string that selects the target client, and returns void. Only the
 * media, measurement and text methods carry a second argument: a MediaConfigurationDto, a media
 * URL, a MeasurementInstrumentDto or a TextMessageDto.
 */
using System;
using VelsaRio.Model.Transfer;
using VelsaRio.Model.Business;
using System.ServiceModel;


namespace VelsaRio.Services
{
    /// <summary>
    /// Represents the methods a mobile client has to provide to be useable as a teltavo tunneling client
    /// </summary>
    public interface IMobileClientMethods
    {
        void RequestLocationUpdate(String transportId);

        void RequestDeviceInfo(String transportId);

        void UpdateConnectionStatus(String transportId, ConnectionStateDto status);

        void RequestUserInfo(String transportId);

        void RequestMedicalInfo(String transportId);

        void DisplayUserLocationMap(String transportId);

        void CloseUserLocationMap(String transportId);

        void GetInstrumentList(String transportId);

        void RequestMediaUpstreaming(String transportId, MediaConfigurationDto mediaCofiguration);

        void RequestMediaDownstreaming(String transportId, String mediaUrl);

        void RequestStartMeasurement(String transportId, MeasurementInstrumentDto instrument);

        void RequestStopMeasurement(String transportId, MeasurementInstrumentDto instrument);

        void IncomingTextMessage(String transportId, TextMessageDto textMessage);

        void RequestConnectionLatencyInfo(String transportId);
    }
}
