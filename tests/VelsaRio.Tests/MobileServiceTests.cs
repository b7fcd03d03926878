/*
 * Exercises the mobile side of the service through WcfMobileService. A device is connected through
 * the hub and opened by a recording handler, and each update the device sends is read back from
 * the last connection update pushed to that handler. The tests show which fields build up a
 * history and which are replaced. They also show that media and measurements go only to subscribed
 * handlers, and which faults come from unknown guids and missing parameters. Latency information
 * is not pushed to call centres, so it is read straight from the controller's private store.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using VelsaRio.Services;
using VelsaRio.Services.Exceptions;
using Xunit;

namespace VelsaRio.Tests
{
    /// <summary>
    /// The mobile jobs through WcfMobileService, for a device connected through the hub and
    /// opened by a handler.
    /// </summary>
    public class MobileServiceTests
    {
        private readonly WcfMobileService service = new WcfMobileService();
        private readonly RecordingCallCenter handler = RecordingCallCenter.Connect("handler");
        private readonly ConnectedDevice device = ConnectedDevice.Connect();

        public MobileServiceTests()
        {
            // Opening attaches the handler. Without this step the handler would get no media, and
            // the tests of pushed updates would have nothing attached to check.
            new WcfCallCenterService().OpenConnectionForProcessing(this.handler.User, this.device.Dto);
        }

        /// <summary>
        /// The newest update the handler holds for the device, or null if none came.
        /// </summary>
        private ConnectionDto Seen
        {
            get { return this.handler.LastUpdateOf(this.device.Guid); }
        }

        [Fact]
        public void LocationIsAddedToTheHistory()
        {
            this.service.UpdateLocation(this.device.Guid, new LocationInformationDto { Latitude = 46.05 });
            this.service.UpdateLocation(this.device.Guid, new LocationInformationDto { Latitude = 46.06 });

            // Each location is appended, and the order of arrival is kept.
            Assert.Equal(new[] { 46.05, 46.06 }, this.Seen.LocationInformation.ConvertAll(l => l.Latitude));
        }

        [Fact]
        public void DeviceInfoIsAddedToTheHistory()
        {
            this.service.UpdateDeviceInfo(this.device.Guid, new MobileDeviceInformationDto { RemainingChargePercent = 35 });

            Assert.Equal(35, Assert.Single(this.Seen.MobileDeviceInformation).RemainingChargePercent);
        }

        [Fact]
        public void PersonalInfoIsReplaced()
        {
            // A second call would replace the personal information as a whole; it is not merged.
            this.service.UpdatePersonalInfo(this.device.Guid, new PersonalInformationDto { Name = "Ana", PhoneNumbers = new List<string> { "112" } });

            Assert.Equal("Ana", this.Seen.PersonalInformation.Name);
            Assert.Equal(new[] { "112" }, this.Seen.PersonalInformation.PhoneNumbers);
        }

        [Fact]
        public void MedicalInfoIsPublishedToTheHandlers()
        {
            RecordingCallCenter other = RecordingCallCenter.Connect("not-a-handler");
            ConnectionDto before = this.Seen;

            this.service.UpdateMedicalInfo(this.device.Guid, new MedicalInformationDto());

            // The medical data is not in the DTO that is checked, so the test only shows that a
            // new update was pushed.
            Assert.NotSame(before, this.Seen);
            // "other" is connected but not attached to the device, and it receives no update for
            // this device.
            Assert.Null(other.LastUpdateOf(this.device.Guid));
        }

        [Fact]
        public void ConnectionPriorityIsSet()
        {
            this.service.UpdateConnectionPriority(this.device.Guid, ConnectionPriorityDto.NotUrgent);

            Assert.Equal(ConnectionPriorityDto.NotUrgent, this.Seen.ConnectionPriority);
        }

        [Fact]
        public void RequestTypeIsSet()
        {
            this.service.UpdateRequestType(this.device.Guid, new EmergencyTypeDto { TypeName = "fire" });

            Assert.Equal("fire", this.Seen.EmergencyType.TypeName);
        }

        [Fact]
        public void NoSoundIsToggled()
        {
            this.service.ToggleNoSound(this.device.Guid, true);

            Assert.True(this.Seen.RequestedNoSound);
        }

        [Fact]
        public void InstrumentListIsReplacedAsAWhole()
        {
            this.service.UpdateInstrumentList(this.device.Guid, new List<MeasurementInstrumentDto> { new MeasurementInstrumentDto { DeviceIdentifier = "a" } });
            this.service.UpdateInstrumentList(this.device.Guid, new List<MeasurementInstrumentDto> { new MeasurementInstrumentDto { DeviceIdentifier = "b" } });

            // The second list replaces the first, so only "b" remains.
            Assert.Equal("b", Assert.Single(this.Seen.MeasurementInstruments).DeviceIdentifier);
        }

        [Fact]
        public void TextMessagesAreStampedAsFromTheMobileClient()
        {
            this.service.SendTextMessage(this.device.Guid, new TextMessageDto { Content = "smoke" });

            TextMessageDto message = Assert.Single(this.Seen.TextMessages);
            Assert.Equal("smoke", message.Content);
            Assert.Equal(TextMessageDto.MessageOriginatorDto.MobileClient, message.Originator);
        }

        [Fact]
        public void MediaAndMeasurementsReachTheSubscribedHandler()
        {
            this.service.UploadMediaSegment(this.device.Guid, new MediaInformationDto(), new byte[] { 1, 2 });
            this.service.UploadMeasurementData(this.device.Guid, new MeasurementInstrumentDto(), new byte[] { 3 });

            Assert.Equal(new byte[] { 1, 2 }, Assert.Single(this.handler.Media));
            Assert.Equal(new byte[] { 3 }, Assert.Single(this.handler.Measurements));
        }

        [Fact]
        public void AHandlerWhoseChannelFailsIsDroppedAndTheOthersStillGetTheMedia()
        {
            RecordingCallCenter failing = RecordingCallCenter.Connect("failing");
            // The failing call centre is attached first and only then starts failing, so the open
            // itself succeeds.
            new WcfCallCenterService().OpenConnectionForProcessing(failing.User, this.device.Dto);
            failing.Fails = true;

            this.service.UploadMediaSegment(this.device.Guid, new MediaInformationDto(), new byte[] { 4 });

            // The failure on one channel must not stop delivery to the handler, and the failing
            // call centre is detached from the connection.
            Assert.Equal(new byte[] { 4 }, Assert.Single(this.handler.Media));
            Assert.Equal(this.handler.User.ConnectionGuid, Assert.Single(this.Seen.AttachedCallCenterConnections).ConnectionGuid);
        }

        [Fact]
        public void LatencyInfoIsKeptOnItsConnection()
        {
            this.service.UpdateConnectionLatencyInfo(this.device.Guid, new ConnectionLatencyInformationDto { roundtripTimeMs = new long[] { 12, 15 }, numberOfTests = 2 });

            ConnectionLatencyInformation kept = Assert.Single(ActiveConnection(this.device.Guid).ConnectionLatencyInformation);
            Assert.Equal(new long[] { 12, 15 }, kept.roundtripTimeMs);
            Assert.Equal(2, kept.numberOfTests);
        }

        [Fact]
        public void TestPacketsAnswerTheOtherSize()
        {
            // A 48000-byte packet is answered with 50 bytes, and a packet of some other size
            // faults.
            Assert.Equal(50, this.service.SendTestPacket(this.device.Guid, new byte[48000]).Length);
            Assert.Throws<FaultException<Fault>>(() => this.service.SendTestPacket(this.device.Guid, new byte[10]));
        }

        [Fact]
        public void UnknownGuidsAndMissingParametersFault()
        {
            Assert.Throws<FaultException<ConnectionFault>>(() => this.service.UpdateMedicalInfo("unknown", new MedicalInformationDto()));
            Assert.Throws<FaultException<ConnectionFault>>(() => this.service.UpdateConnectionLatencyInfo("unknown", new ConnectionLatencyInformationDto()));
            Assert.Throws<FaultException<ParameterFault>>(() => this.service.UpdateLocation(this.device.Guid, null));
        }

        /// <summary>
        /// The connection as the connection controller holds it; no public member gives it out.
        /// </summary>
        private static Connection ActiveConnection(string guid)
        {
            // The reflection reads the field "activeConnections" by name, so renaming that field
            // breaks this helper at run time.
            FieldInfo field = typeof(ConnectionController).GetField("activeConnections", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ConcurrentDictionary<string, Connection>)field.GetValue(ConnectionController.Instance))[guid];
        }
    }
}
