/*
 * Exercises the call-centre side of the service through WcfCallCenterService, with a
 * WcfMobileService for the device-side calls that some tests need. Each test starts from the same
 * state: a recording call centre named "handler" and a device connected through the hub, which the
 * handler has already opened for processing. The tests then check three kinds of effect:
 * connection updates pushed to call centres, calls reaching the device, and the faults raised for
 * a wrong state or bad input. Media tests also cover the per-device media queue that the device
 * reads through GetMediaSegment.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using VelsaRio.Services;
using VelsaRio.Services.Exceptions;
using Xunit;

namespace VelsaRio.Tests
{
    /// <summary>
    /// The call-centre jobs through WcfCallCenterService, a device connected through the hub and
    /// opened by a handler.
    /// </summary>
    public class CallCenterServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// handler and device. The controllers behind the services stay shared.
        /// </summary>
        private readonly WcfCallCenterService service = new WcfCallCenterService();
        private readonly WcfMobileService mobileService = new WcfMobileService();
        private readonly RecordingCallCenter handler = RecordingCallCenter.Connect("handler");
        private readonly ConnectedDevice device = ConnectedDevice.Connect();

        /// <summary>
        /// Opening here makes the handler the only attached call centre before any test runs. Tests
        /// that need a second handler or an idle call centre connect it themselves.
        /// </summary>
        public CallCenterServiceTests()
        {
            this.service.OpenConnectionForProcessing(this.handler.User, this.device.Dto);
        }

        [Fact]
        public void OpenAttachesTheHandlerAndTellsTheDevice()
        {
            ConnectionDto opened = this.service.GetActiveConnections(this.handler.User).Single(c => c.ConnectionGuid == this.device.Guid);

            Assert.Equal(ConnectionStateDto.InProgress, opened.ConnectionState);
            Assert.Equal(this.handler.User.ConnectionGuid, Assert.Single(opened.AttachedCallCenterConnections).ConnectionGuid);
            Assert.Equal(ConnectionStateDto.InProgress, this.device.LastCall("UpdateConnectionStatus").Single());
            // A second open of a connection that is already InProgress must fault rather than
            // attach the handler twice.
            Assert.Throws<FaultException<TargetStateFault>>(() => this.service.OpenConnectionForProcessing(this.handler.User, this.device.Dto));
        }

        [Fact]
        public void SetConnectionPriorityChangesIt()
        {
            // Only the guid and the new priority are filled in. The test expects the service to
            // find the connection by guid and to push the change back to the handler.
            this.service.SetConnectionPriority(this.handler.User, new ConnectionDto { ConnectionGuid = this.device.Guid, ConnectionPriority = ConnectionPriorityDto.NotUrgent });

            Assert.Equal(ConnectionPriorityDto.NotUrgent, this.handler.LastUpdateOf(this.device.Guid).ConnectionPriority);
        }

        [Fact]
        public void MoveToHoldDetachesTheLastHandler()
        {
            this.service.MoveConnectionToHold(this.handler.User, this.device.Dto);

            ConnectionDto held = this.handler.LastUpdateOf(this.device.Guid);
            Assert.Equal(ConnectionStateDto.Hold, held.ConnectionState);
            // The handler was the only one attached, so after the move to Hold the list of
            // attached call centres is empty.
            Assert.Empty(held.AttachedCallCenterConnections);
        }

        [Fact]
        public void MarkProcessedClosesTheConnectionForFurtherUpdates()
        {
            this.service.MarkProcessedCloseConnection(this.handler.User, this.device.Dto);

            Assert.Equal(ConnectionStateDto.Processed, this.handler.LastUpdateOf(this.device.Guid).ConnectionState);
            Assert.Equal(ConnectionStateDto.Processed, this.device.LastCall("UpdateConnectionStatus").Single());
            // Once the connection is Processed it is closed both ways: device updates through the
            // mobile service and handler requests both fault.
            Assert.Throws<FaultException<TargetStateFault>>(() => this.mobileService.UpdateLocation(this.device.Guid, new LocationInformationDto()));
            Assert.Throws<FaultException<TargetStateFault>>(() => this.service.RequestRemoteAction(this.handler.User, this.device.Dto, RemoteActionDto.requestLocation));
        }

        /// <summary>
        /// Each case pairs a remote action with the name of the device-side method it must call.
        /// Assert.Empty then checks that the call carried no arguments.
        /// </summary>
        [Theory]
        [InlineData(RemoteActionDto.requestLocation, "RequestLocationUpdate")]
        [InlineData(RemoteActionDto.requestDeviceStatusinformation, "RequestDeviceInfo")]
        [InlineData(RemoteActionDto.requestShowLocationMap, "DisplayUserLocationMap")]
        [InlineData(RemoteActionDto.requestInstrumentList, "GetInstrumentList")]
        public void RemoteActionsReachTheDevice(RemoteActionDto action, string clientMethod)
        {
            this.service.RequestRemoteAction(this.handler.User, this.device.Dto, action);

            Assert.Empty(this.device.LastCall(clientMethod));
        }

        [Fact]
        public void MediaUpstreamingIsRequestedWithTheConfigurationBroughtIntoRange()
        {
            // The values are chosen to lie out of range. The test expects -5 and -1 to be raised
            // to 0 and 50 to be lowered to 10 before the request reaches the device.
            this.service.RequestMediaUpstreaming(this.handler.User, this.device.Dto, new MediaConfigurationDto { PictureFps = -5, AudioCompressionQuality = 50, PictureCompressionQuality = -1 });

            MediaConfigurationDto requested = (MediaConfigurationDto)this.device.LastCall("RequestMediaUpstreaming").Single();
            Assert.Equal(0, requested.PictureFps);
            Assert.Equal(10, requested.AudioCompressionQuality);
            Assert.Equal(0, requested.PictureCompressionQuality);
        }

        [Fact]
        public void MediaDownstreamingIsRequestedWithItsUrl()
        {
            this.service.RequestMediaDownstreaming(this.handler.User, this.device.Dto, "rtsp://media.invalid/stream");

            Assert.Equal("rtsp://media.invalid/stream", this.device.LastCall("RequestMediaDownstreaming").Single());
        }

        [Fact]
        public void MeasurementsAreStartedAndStoppedOnTheDevice()
        {
            MeasurementInstrumentDto instrument = new MeasurementInstrumentDto { DeviceIdentifier = "ecg-1" };

            this.service.RequestStartMeasurement(this.handler.User, this.device.Dto, instrument);
            this.service.RequestStopMeasurement(this.handler.User, this.device.Dto, instrument);

            // Assert.Same holds because everything runs in-process, so the very instrument object
            // given to the service reaches the device.
            Assert.Same(instrument, this.device.LastCall("RequestStartMeasurement").Single());
            Assert.Same(instrument, this.device.LastCall("RequestStopMeasurement").Single());
        }

        [Fact]
        public void TextMessagesReachTheDeviceStampedAsFromTheCallCenter()
        {
            // No originator is set here. The test expects the service to stamp the message as
            // coming from the call centre.
            this.service.SendTextMessage(this.handler.User, this.device.Dto, new TextMessageDto { Content = "help is coming" });

            TextMessageDto received = (TextMessageDto)this.device.LastCall("IncomingTextMessage").Single();
            Assert.Equal("help is coming", received.Content);
            Assert.Equal(TextMessageDto.MessageOriginatorDto.CallCenterClient, received.Originator);
            // The message the device receives and the copy kept on the connection carry the same
            // timestamp.
            Assert.Equal(received.TimeStamp, Assert.Single(this.handler.LastUpdateOf(this.device.Guid).TextMessages).TimeStamp);
        }

        [Fact]
        public void OnlyAHandlerOfAConnectedDeviceMayRequestActions()
        {
            RecordingCallCenter other = RecordingCallCenter.Connect("other");
            // A call centre that is connected but not attached to the connection may not act on
            // it.
            Assert.Throws<FaultException<TargetStateFault>>(() => this.service.RequestRemoteAction(other.User, this.device.Dto, RemoteActionDto.requestLocation));

            // After the device leaves the hub, even the attached handler faults on a remote
            // action.
            this.device.Hub.Invoke("SignalRMobileHub", "Disconnect", this.device.Guid);
            Assert.Throws<FaultException<TargetStateFault>>(() => this.service.RequestRemoteAction(this.handler.User, this.device.Dto, RemoteActionDto.requestLocation));
            // Closing as processed still works for a disconnected device and reaches the Processed
            // state.
            this.service.MarkProcessedCloseConnection(this.handler.User, this.device.Dto);
            Assert.Equal(ConnectionStateDto.Processed, this.handler.LastUpdateOf(this.device.Guid).ConnectionState);
        }

        [Fact]
        public void UnknownCallersAndMissingParametersFault()
        {
            // An unknown call-centre guid and an unknown connection guid both fault as a
            // ConnectionFault. A missing media configuration faults as a ParameterFault instead.
            Assert.Throws<FaultException<ConnectionFault>>(() => this.service.GetActiveConnections(new CallCenterConnectionDto { ConnectionGuid = "unknown" }));
            Assert.Throws<FaultException<ConnectionFault>>(() => this.service.OpenConnectionForProcessing(this.handler.User, new ConnectionDto { ConnectionGuid = "unknown" }));
            Assert.Throws<FaultException<ParameterFault>>(() => this.service.RequestMediaUpstreaming(this.handler.User, this.device.Dto, null));
        }

        [Fact]
        public void TheLastHandlerLeavingPutsTheConnectionOnHold()
        {
            // The observer is never attached, yet it still sees the Hold update that follows when
            // the handler disconnects.
            RecordingCallCenter observer = RecordingCallCenter.Connect("observer");

            this.service.Disconnect(this.handler.User);

            Assert.Equal(ConnectionStateDto.Hold, observer.LastUpdateOf(this.device.Guid).ConnectionState);
            Assert.Throws<FaultException<TargetStateFault>>(() => this.service.RequestRemoteAction(this.handler.User, this.device.Dto, RemoteActionDto.requestLocation));
        }

        [Fact]
        public void ReconnectAfterLeavingReceivesUpdatesAgain()
        {
            this.service.Disconnect(this.handler.User);
            // A new callback object is registered under the old user. A device that arrives
            // afterwards must reach that new object, which shows updates go to it and not to the
            // callback dropped at Disconnect.
            RecordingCallCenter reconnected = new RecordingCallCenter();

            CallCenterController.Instance.CallCenterClientReconnects(this.handler.User, reconnected);
            string later = ConnectedDevice.Connect().Guid;

            Assert.NotNull(reconnected.LastUpdateOf(later));
        }

        [Fact]
        public void TransferMovesTheConnectionAndItsMediaToTheTarget()
        {
            RecordingCallCenter target = RecordingCallCenter.Connect("target");

            // The transfer is made by the handler's user alone. The connection is not named, so
            // the transfer acts on what the handler has open.
            this.service.TransferConnection(this.handler.User, new List<CallCenterConnectionDto> { target.User });

            List<string> handlers = target.LastUpdateOf(this.device.Guid).AttachedCallCenterConnections.Select(c => c.ConnectionGuid).ToList();
            Assert.Equal(new[] { target.User.ConnectionGuid }, handlers);
            // The media is uploaded after the transfer. It must land only at the target, which
            // shows the media subscription moved along with the handler list.
            this.mobileService.UploadMediaSegment(this.device.Guid, new MediaInformationDto(), new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, Assert.Single(target.Media));
            Assert.Empty(this.handler.Media);
        }

        [Fact]
        public void TransferWithoutAnOpenConnectionFaults()
        {
            RecordingCallCenter idle = RecordingCallCenter.Connect("idle");

            // The idle call centre has nothing open, so it has nothing to transfer.
            Assert.Throws<FaultException<TargetStateFault>>(() =>
                this.service.TransferConnection(idle.User, new List<CallCenterConnectionDto> { this.handler.User }));
        }

        [Fact]
        public void MediaQueuesForTheDeviceHoldTwentySegments()
        {
            // Before any upload, the queue hands back a container whose IsInitializedContainer is
            // false.
            Assert.False(this.mobileService.GetMediaSegment(this.device.Guid).IsInitializedContainer);

            // Twenty-one uploads: the first 20 are accepted and the 21st returns false because the
            // queue is full.
            bool[] accepted = Enumerable.Range(0, 21).Select(i => this.service.UploadMediaSegment(this.handler.User, new MediaInformationDto(), new[] { (byte)i })).ToArray();

            Assert.Equal(Enumerable.Repeat(true, 20).Concat(new[] { false }), accepted);
            // The first read returns the segment holding 0, so segments leave the queue in the
            // order they were uploaded.
            Assert.Equal(new byte[] { 0 }, this.mobileService.GetMediaSegment(this.device.Guid).MediaData);
        }

        [Fact]
        public void OneCallCenterLeavingKeepsTheMediaOfAnother()
        {
            RecordingCallCenter leaving = RecordingCallCenter.Connect("leaving");
            Assert.True(this.service.UploadMediaSegment(this.handler.User, new MediaInformationDto(), new byte[] { 1 }));
            // This read takes segment 1 out of the queue, so the next read can only show what is
            // uploaded after it.
            Assert.Equal(new byte[] { 1 }, this.mobileService.GetMediaSegment(this.device.Guid).MediaData);

            // The leaving call centre never opened the connection. Its disconnect must not drop
            // the handler's queue for the device.
            this.service.Disconnect(leaving.User);

            Assert.True(this.service.UploadMediaSegment(this.handler.User, new MediaInformationDto(), new byte[] { 2 }));
            AudioVideoContainerDto segment = this.mobileService.GetMediaSegment(this.device.Guid);
            Assert.True(segment.IsInitializedContainer);
            Assert.Equal(new byte[] { 2 }, segment.MediaData);
        }

        [Fact]
        public void EndingOneSubscriptionKeepsTheMediaQueuesOfTheOthers()
        {
            ConnectedDevice second = ConnectedDevice.Connect();
            this.service.OpenConnectionForProcessing(this.handler.User, second.Dto);
            // The handler opens and closes a second device. Ending that subscription must leave
            // the queue of the first device working.
            this.service.MarkProcessedCloseConnection(this.handler.User, second.Dto);

            Assert.True(this.service.UploadMediaSegment(this.handler.User, new MediaInformationDto(), new byte[] { 1 }));
            Assert.Equal(new byte[] { 1 }, this.mobileService.GetMediaSegment(this.device.Guid).MediaData);

            RecordingCallCenter later = RecordingCallCenter.Connect("later");
            this.service.OpenConnectionForProcessing(later.User, this.device.Dto);
            // The handler disconnects while "later" is still attached to the device, so the queue
            // must survive for "later".
            this.service.Disconnect(this.handler.User);

            Assert.True(this.service.UploadMediaSegment(later.User, new MediaInformationDto(), new byte[] { 2 }));
            Assert.Equal(new byte[] { 2 }, this.mobileService.GetMediaSegment(this.device.Guid).MediaData);
        }
    }
}
