/*
 * Exposes the mobile-client side of the WCF service. Each operation checks that the GUID
 * identifying the client and any required object or byte array are not null, throws a
 * FaultException of ParameterFault if one is, and otherwise forwards the call unchanged to the
 * MobileClientController singleton. SendTestPacket and Ping are the exceptions: they answer
 * directly without the controller. SendTestPacket returns random payloads of fixed sizes, and Ping
 * echoes its argument.
 */
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using VelsaRio.Model.Business;
using System.Collections.Generic;
using System;
using VelsaRio.Services.Exceptions;
using System.ServiceModel;



namespace VelsaRio.Services
{
    public class WcfMobileService : IWcfMobileService
    {

        /// <summary>
        /// Every instance gets the same controller through Instance, so updates from every mobile
        /// client end up in one shared place.
        /// </summary>
        private readonly MobileClientController mobileClientController;

        public WcfMobileService()
        {
            this.mobileClientController = MobileClientController.Instance;
        }


        public void UpdateLocation(string guid, LocationInformationDto location)
        {
            // Only null is rejected; an empty or unknown GUID string is passed on to the
            // controller.
            if (guid == null || location == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or location cannot be null."));
                throw fe;
            }

            this.mobileClientController.ClientUpdatedLocation(guid, location);
        }

        public void UpdateDeviceInfo(string guid, MobileDeviceInformationDto deviceInfo)
        {
            if (guid == null || deviceInfo == null)
            {
                // Device information is forwarded as received, with no check of its fields.
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or deviceInfo cannot be null."));
                throw fe;
            }

            this.mobileClientController.ClientUpdatedDeviceInfo(guid, deviceInfo);
        }


        public void UpdatePersonalInfo(string guid, PersonalInformationDto userInfo)
        {
            if (guid == null || userInfo == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or userInfo cannot be null."));
                throw fe;
            }

            // Forwards to the controller's personal-information handler; the GUID is the only way
            // the client is identified.
            this.mobileClientController.ClientUpdatedPersonalInfo(guid, userInfo);
        }


        public void UpdateMedicalInfo(string guid, MedicalInformationDto medicalInfo)
        {
            if (guid == null || medicalInfo == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or medicalInfo cannot be null."));
                throw fe;
            }

            // The controller method is spelled ClientUpdatedMedicalinfo with a lower-case i; a
            // rename must match that spelling.
            this.mobileClientController.ClientUpdatedMedicalinfo(guid, medicalInfo);
        }


        public void UpdateConnectionPriority(string guid, ConnectionPriorityDto priority)
        {
            // priority is an enum and cannot be null, so only the GUID is checked.
            if (guid == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID cannot be null."));
                throw fe;
            }

            this.mobileClientController.ClientUpdatedConnectionPriority(guid, priority);
        }


        public void UpdateRequestType(string guid, EmergencyTypeDto requestType)
        {
            if (guid == null || requestType == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or requestType cannot be null."));
                throw fe;
            }

            // Forwards the emergency type unchanged to the controller.
            this.mobileClientController.ClientUpdatedRequestType(guid, requestType);
        }


        public void ToggleNoSound(string guid, Boolean noSound)
        {
            // noSound is a plain Boolean, so only the GUID needs a null check.
            if (guid == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID cannot be null."));
                throw fe;
            }

            this.mobileClientController.ClientUpdatedNoSoundStatus(guid, noSound);
        }

        public void UpdateInstrumentList(string guid, List<MeasurementInstrumentDto> instruments)
        {
            // A null list is rejected, but an empty list is forwarded as it is.
            if (guid == null || instruments == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or the instrument list cannot be null."));
                throw fe;
            }

            this.mobileClientController.ClientUpdatedInstrumentList(guid, instruments);
        }


        public void UploadMediaSegment(string guid, MediaInformationDto mediaInfo, byte[] mediaData)
        {
            if (guid == null || mediaInfo == null || mediaData == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID, data or the media info cannot be null."));
                throw fe;
            }

            // The payload bytes and their description are forwarded together; their sizes are not
            // checked here.
            this.mobileClientController.ClientUploadedMediaData(guid, mediaInfo, mediaData);
        }


        public void UploadMeasurementData(string guid, MeasurementInstrumentDto instrument, byte[] measurementData)
        {
            if (guid == null || instrument == null || measurementData == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID, data or the instrument cannot be null."));
                throw fe;
            }

            // The instrument tells the controller which device produced the bytes.
            this.mobileClientController.ClientUploadedMeasurementData(guid, instrument, measurementData);
        }


        public void SendTextMessage(string guid, TextMessageDto textMessage)
        {
            if (guid == null || textMessage == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or message cannot be null."));
                throw fe;
            }

            // Mirrors the call-center SendTextMessage, but the sender is identified by its GUID
            // instead of a connection object.
            this.mobileClientController.ClientSentTextMessage(guid, textMessage);
        }


        /// <summary>
        /// returns 12*4k packet after send 50 packet, returns 50 packet after 12*4k packet
        /// used to calculate variables for get back with rejoin
        /// </summary>
        public byte[] SendTestPacket(string guid, byte[] testPacket)
        {
            // The GUID is checked for null but not used afterwards; the reply depends only on the
            // packet length.
            if (guid == null || testPacket == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or test packet cannot be null."));
                throw fe;
            }


            // A 50-byte probe is answered with 50 * 40 * 24 = 48000 bytes, so the client can time
            // a large download.
            if (testPacket.Length == 50)
            {
                byte[] returnBytes = new byte[50 * 40 * 24];
                // The bytes come from a freshly seeded Random and carry no information; only their
                // count matters to the client.
                Random random = new Random();
                random.NextBytes(returnBytes);
                return returnBytes;
            }
            else if (testPacket.Length == 50 * 40 * 24)
            {
                // A 48000-byte probe is answered with a 50-byte reply, so the client can time a
                // large upload against a small download.
                byte[] returnBytes = new byte[50];
                Random random = new Random();
                random.NextBytes(returnBytes);
                return returnBytes;
            }
            else
            {
                // Any other length, 51 for example, gets a plain Fault, not a ParameterFault, so
                // the client can tell a bad size from a missing argument.
                FaultException<Fault> fe = new FaultException<Fault>(new Fault("Wrong length for test packet."));
                throw fe;
            }
        }

        /// <summary>
        /// ClientSideLatencyMeasurements
        /// </summary>
        public void UpdateConnectionLatencyInfo(string guid, ConnectionLatencyInformationDto latencyInfo)
        {
            if (guid == null || latencyInfo == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID or latencyInfo cannot be null."));
                throw fe;
            }

            // Latency figures measured on the client are forwarded unchanged to the controller.
            this.mobileClientController.ClientUpdatedConnectionLatencyInfo(guid, latencyInfo);
        }


        /// <summary>
        /// Returns the requested media segment.
        /// </summary>
        public AudioVideoContainerDto GetMediaSegment(string guid)
        {
            if (guid == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("GUID cannot be null."));
                throw fe;
            }

           // The container comes straight from the controller.
           return this.mobileClientController.ClientGetMediaSegment(guid);
        }


        /// <summary>
        /// Pings the service - needed to keep service running in long connection phase.
        /// </summary>
        public int Ping(int pingSequence)
        {
            // Echoes the sequence number with no side effects, the same as the call-center Ping.
            return pingSequence;
        }





    }
}
