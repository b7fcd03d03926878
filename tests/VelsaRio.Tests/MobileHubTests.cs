/*
 * Drives the SignalR mobile hub in-process. A device connects, gets a guid and is told it arrived,
 * and every connected call centre sees the connection. Leaving and returning then flips
 * clientDisconnected in what call centres see, whether the client calls the hub methods itself or
 * the transport stops and starts.
 */
using System;
using System.Linq;
using Microsoft.AspNet.SignalR;
using Owin;
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using Xunit;

namespace VelsaRio.Tests
{
    public class MobileHubTests
    {
        public MobileHubTests()
        {
            // The application start and the OWIN startup run before each test, as hosting would
            // run them, so the hub is set up before any client starts.
            new Global().Application_Start(this, EventArgs.Empty);
            new Startup().Configuration(new AppBuilder());
        }

        [Fact]
        public void ConnectReturnsAGuidThatCallCentresSeeAndTellsTheClientItArrived()
        {
            RecordingCallCenter callCenter = RecordingCallCenter.Connect("operator");
            InProcessHubConnection mobile = new InProcessHubConnection();
            mobile.Start();

            string guid = (string)mobile.Invoke("SignalRMobileHub", "Connect");

            Assert.Contains(CallCenterController.Instance.ClientGetActiveConnections(callCenter.User), c => c.ConnectionGuid == guid);
            Assert.NotNull(callCenter.LastUpdateOf(guid));
            Assert.Contains(mobile.Received, call => call.Method == "UpdateConnectionStatus" && ConnectionStateDto.Arrived.Equals(call.Arguments.Single()));
        }

        [Fact]
        public void DisconnectAndReconnectFlipClientDisconnectedAsCallCentresSeeIt()
        {
            RecordingCallCenter callCenter = RecordingCallCenter.Connect("operator");
            ConnectedDevice device = ConnectedDevice.Connect();
            InProcessHubConnection mobile = device.Hub;
            string guid = device.Guid;

            // The first half toggles the state through explicit Disconnect and Reconnect hub
            // calls.
            mobile.Invoke("SignalRMobileHub", "Disconnect", guid);
            Assert.True(callCenter.LastUpdateOf(guid).clientDisconnected);
            mobile.Invoke("SignalRMobileHub", "Reconnect", guid);
            Assert.False(callCenter.LastUpdateOf(guid).clientDisconnected);

            // The second half toggles the same flag by stopping and restarting the transport
            // itself.
            mobile.Stop();
            Assert.True(callCenter.LastUpdateOf(guid).clientDisconnected);
            mobile.Start();
            mobile.Reconnect();
            Assert.False(callCenter.LastUpdateOf(guid).clientDisconnected);
        }
    }
}
