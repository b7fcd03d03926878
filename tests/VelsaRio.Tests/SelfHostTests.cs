/*
 * Starts the self-hosted program and reaches it as real clients would. A mobile channel factory
 * talks to the first host and a duplex call-centre factory to the second. A recording callback is
 * registered through a real call-centre connection, a device connects over the hub, and the test
 * then waits for the resulting update to arrive over the duplex channel. The program is stopped in
 * finally even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Microsoft.AspNet.SignalR;
using VelsaRio.Model.Transfer;
using VelsaRio.SelfHost;
using VelsaRio.Services;
using Xunit;

namespace VelsaRio.Tests
{
    public class SelfHostTests
    {
        [Fact]
        public void MobileAndCallCenterClientsReachTheStartedServer()
        {
            Program program = Program.Start();
            try
            {
                ServiceEndpoint mobileEndpoint = program.Hosts[0].Description.Endpoints[0];
                IWcfMobileService mobile = new ChannelFactory<IWcfMobileService>(mobileEndpoint.Binding, mobileEndpoint.Address).CreateChannel();
                Assert.Equal(7, mobile.Ping(7));
                // This is the reverse of the in-process test: here 50 bytes sent bring back 48000.
                Assert.Equal(48000, mobile.SendTestPacket("any", new byte[50]).Length);

                ServiceEndpoint callCenterEndpoint = program.Hosts[1].Description.Endpoints[0];
                RecordingCallCenter callback = new RecordingCallCenter();
                // The InstanceContext wraps the recording callback, so the server's pushes over
                // this channel land in its lists.
                DuplexChannelFactory<IWcfCallCenterService> factory = new DuplexChannelFactory<IWcfCallCenterService>(
                    new InstanceContext(callback), callCenterEndpoint.Binding, callCenterEndpoint.Address);
                IWcfCallCenterService callCenter = factory.CreateChannel();
                Assert.Equal(3, callCenter.Ping(3));
                CallCenterConnectionDto user = callCenter.Connect(new UserCredentialsDto { UserName = "operator" });
                Assert.Equal("operator", user.UserName);
                Assert.NotEqual(Guid.Empty, Guid.Parse(user.ConnectionGuid));

                InProcessHubConnection device = new InProcessHubConnection();
                device.Start();
                string guid = (string)device.Invoke("SignalRMobileHub", "Connect");
                Stopwatch waited = Stopwatch.StartNew();
                // The update comes back asynchronously over the channel, so the test polls every
                // 50 ms for up to ten seconds.
                while (callback.LastUpdateOf(guid) == null && waited.Elapsed < TimeSpan.FromSeconds(10))
                {
                    Thread.Sleep(50);
                }

                Assert.NotNull(callback.LastUpdateOf(guid));
                // Abort closes the client channel without the close handshake before the program
                // stops.
                factory.Abort();
            }
            finally
            {
                program.Stop();
            }
        }
    }
}
