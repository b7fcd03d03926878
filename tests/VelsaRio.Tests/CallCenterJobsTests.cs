using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using VelsaRio.Services;
using VelsaRio.Services.Exceptions;
using Xunit;

namespace VelsaRio.Tests
{
    public class CallCenterJobsTests
    {
        private readonly WcfCallCenterService callCenterService = new WcfCallCenterService();
        private readonly WcfMobileService mobileService = new WcfMobileService();

        [Fact]
        public void TransferMovesTheConnectionAndItsMediaToTheTarget()
        {
            RecordingCallCenter requester = RecordingCallCenter.Connect("requester");
            RecordingCallCenter target = RecordingCallCenter.Connect("target");
            string device = MobileClientController.Instance.ClientConnected("transport-transfer");
            this.callCenterService.OpenConnectionForProcessing(requester.User, new ConnectionDto { ConnectionGuid = device });

            this.callCenterService.TransferConnection(requester.User, new List<CallCenterConnectionDto> { target.User });

            List<string> handlers = target.LastUpdateOf(device).AttachedCallCenterConnections.Select(c => c.ConnectionGuid).ToList();
            Assert.Equal(new[] { target.User.ConnectionGuid }, handlers);
            this.mobileService.UploadMediaSegment(device, new MediaInformationDto(), new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, Assert.Single(target.Media));
            Assert.Empty(requester.Media);
        }

        [Fact]
        public void TransferWithoutAnOpenConnectionFaults()
        {
            RecordingCallCenter requester = RecordingCallCenter.Connect("idle");
            RecordingCallCenter target = RecordingCallCenter.Connect("target");

            Assert.Throws<FaultException<TargetStateFault>>(() =>
                this.callCenterService.TransferConnection(requester.User, new List<CallCenterConnectionDto> { target.User }));
        }

        [Fact]
        public void OneCallCenterLeavingKeepsTheMediaOfAnother()
        {
            RecordingCallCenter leaving = RecordingCallCenter.Connect("leaving");
            RecordingCallCenter handler = RecordingCallCenter.Connect("handler");
            string device = MobileClientController.Instance.ClientConnected("transport-media");
            this.callCenterService.OpenConnectionForProcessing(handler.User, new ConnectionDto { ConnectionGuid = device });
            Assert.True(this.callCenterService.UploadMediaSegment(handler.User, new MediaInformationDto(), new byte[] { 1 }));
            Assert.Equal(new byte[] { 1 }, this.mobileService.GetMediaSegment(device).MediaData);

            this.callCenterService.Disconnect(leaving.User);

            Assert.True(this.callCenterService.UploadMediaSegment(handler.User, new MediaInformationDto(), new byte[] { 2 }));
            AudioVideoContainerDto segment = this.mobileService.GetMediaSegment(device);
            Assert.True(segment.IsInitializedContainer);
            Assert.Equal(new byte[] { 2 }, segment.MediaData);
        }
    }

    public class MobileJobsTests
    {
        private readonly WcfMobileService mobileService = new WcfMobileService();

        [Fact]
        public void MedicalAndLatencyInfoForAnUnknownGuidFault()
        {
            Assert.Throws<FaultException<ConnectionFault>>(() => this.mobileService.UpdateMedicalInfo("unknown", new MedicalInformationDto()));
            Assert.Throws<FaultException<ConnectionFault>>(() => this.mobileService.UpdateConnectionLatencyInfo("unknown", new ConnectionLatencyInformationDto()));
        }

        [Fact]
        public void LatencyInfoIsKeptOnItsConnection()
        {
            string device = MobileClientController.Instance.ClientConnected("transport-latency");

            this.mobileService.UpdateConnectionLatencyInfo(device, new ConnectionLatencyInformationDto { roundtripTimeMs = new long[] { 12, 15 }, numberOfTests = 2 });

            ConnectionLatencyInformation kept = Assert.Single(ActiveConnection(device).ConnectionLatencyInformation);
            Assert.Equal(new long[] { 12, 15 }, kept.roundtripTimeMs);
            Assert.Equal(2, kept.numberOfTests);
        }

        /// <summary>
        /// The connection as the connection controller holds it; no public member gives it out.
        /// </summary>
        private static Connection ActiveConnection(string guid)
        {
            FieldInfo field = typeof(ConnectionController).GetField("activeConnections", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ConcurrentDictionary<string, Connection>)field.GetValue(ConnectionController.Instance))[guid];
        }
    }
}
