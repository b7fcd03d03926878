/*
 * Tests the UDP media relay on loopback using two client sockets, one for an operator and one for
 * a device. A peer makes itself known to the relay by pinging with its guid. After that, routing
 * between two guids is switched on either by control packets from the peers or by calls from the
 * program, and media packets are forwarded only along enabled routes. Each test binds its own
 * relay to a freshly found free port and releases it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SimpleUdpMediaClient.Packets;
using SimpleUdpMediaClient.Util;
using VelsaRio.Udp;
using Xunit;

namespace VelsaRio.Tests
{
    public class UdpMediaRelayTests : IDisposable
    {
        private readonly UdpMediaRelayServerCore relay;
        private readonly IPEndPoint relayEndpoint;
        private readonly UdpClient operatorPeer = Peer();
        private readonly UdpClient devicePeer = Peer();

        public UdpMediaRelayTests()
        {
            int port;
            // Binding to port 0 lets the OS pick a free port. The probe is closed before the relay
            // is created, so the relay can bind that same port.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            this.relay = new UdpMediaRelayServerCore(port);
            this.relay.Enable();
            this.relayEndpoint = new IPEndPoint(IPAddress.Loopback, port);
        }

        public void Dispose()
        {
            this.relay.Disable();
            this.operatorPeer.Close();
            this.devicePeer.Close();
        }

        [Fact]
        public void PingIsEchoedWithItsGuidAndSequence()
        {
            PingPacket echo = this.Ping(this.devicePeer, "device-1", 4711);

            Assert.Equal("device-1", echo.SourceGuid);
            Assert.Equal(4711, echo.Sequence);
        }

        [Fact]
        public void ControlPacketsEnableAndDisableForwardingOfMedia()
        {
            // Both peers ping first, so the relay knows each guid's endpoint before any routing
            // refers to it.
            this.Ping(this.operatorPeer, "operator", 1);
            this.Ping(this.devicePeer, "device", 1);

            // Under this test, command 0 starts forwarding from device to operator and command 1
            // stops it again.
            this.Send(this.devicePeer, Control(0, "device", "operator"));
            this.Ping(this.devicePeer, "device", 2);
            byte[] media = Media(0, "device", 1, 2, 3);
            this.Send(this.devicePeer, media);
            Assert.Equal(media, this.operatorPeer.Receive(ref this.anyEndpoint));

            this.Send(this.devicePeer, Control(1, "device", "operator"));
            this.Ping(this.devicePeer, "device", 3);
            this.Send(this.devicePeer, Media(1, "device", 4));
            // The receive timeout is cut from 5000 ms to 500 ms, because here the receive is
            // expected to time out with a SocketException.
            this.operatorPeer.Client.ReceiveTimeout = 500;
            Assert.Throws<SocketException>(() => this.operatorPeer.Receive(ref this.anyEndpoint));
        }

        [Fact]
        public void RoutingFromTheProgramForwardsMediaBothWays()
        {
            this.Ping(this.operatorPeer, "operator", 1);
            this.Ping(this.devicePeer, "device", 1);

            // Routing is enabled separately for each direction, so media flows both ways only
            // after both calls.
            this.relay.EnableRouting("operator", "device");
            this.relay.EnableRouting("device", "operator");
            byte[] toDevice = Media(0, "operator", 7);
            this.Send(this.operatorPeer, toDevice);
            byte[] toOperator = Media(1, "device", 8);
            this.Send(this.devicePeer, toOperator);

            Assert.Equal(toDevice, this.devicePeer.Receive(ref this.anyEndpoint));
            Assert.Equal(toOperator, this.operatorPeer.Receive(ref this.anyEndpoint));
        }

        [Fact]
        public void AControlPacketActsOnlyFromTheEndpointThatPingedWithItsSourceGuid()
        {
            this.Ping(this.operatorPeer, "operator", 1);
            this.Ping(this.devicePeer, "device", 1);
            this.relay.EnableRouting("device", "operator");

            // The control packet names the device as its source but comes from the operator's
            // endpoint. The relay ignores it, and forwarding from the device carries on.
            this.Send(this.operatorPeer, Control(1, "device", "operator"));
            this.Ping(this.operatorPeer, "operator", 2);
            byte[] media = Media(1, "device", 5);
            this.Send(this.devicePeer, media);

            Assert.Equal(media, this.operatorPeer.Receive(ref this.anyEndpoint));
        }

        [Fact]
        public void EnablingWhileThePortIsTakenFailsAndWorksOnceItIsFree()
        {
            // The relay must release its port first, so that the holder can bind it exclusively
            // and Enable then fails.
            this.relay.Disable();
            using (Socket holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                holder.Bind(new IPEndPoint(IPAddress.Any, this.relayEndpoint.Port));
                Assert.Throws<SocketException>(() => this.relay.Enable());
            }

            this.relay.Enable();

            Assert.Equal("device", this.Ping(this.devicePeer, "device", 1).SourceGuid);
        }

        [Fact]
        public void MalformedDatagramsAreIgnoredAndTheRelayKeepsServing()
        {
            // The datagrams are too short or badly formed. A ping afterwards must still be
            // answered, which shows the relay kept running.
            this.Send(this.devicePeer, new byte[] { 3, 1 });
            this.Send(this.devicePeer, new byte[] { 2, 0, 200, 1 });
            this.Send(this.devicePeer, new byte[] { 0 });

            Assert.Equal("device", this.Ping(this.devicePeer, "device", 5).SourceGuid);
        }

        /// <summary>
        /// Receive overwrites this endpoint with the sender on every call, and all receives in a
        /// test share it.
        /// </summary>
        private IPEndPoint anyEndpoint = new IPEndPoint(IPAddress.Any, 0);

        private static UdpClient Peer()
        {
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Five seconds is the default wait. A test that expects a packet fails with a
            // SocketException instead of hanging.
            peer.Client.ReceiveTimeout = 5000;
            return peer;
        }

        private void Send(UdpClient peer, byte[] datagram)
        {
            peer.Send(datagram, datagram.Length, this.relayEndpoint);
        }

        /// <summary>
        /// Pings the relay and returns its echo; a ping after a control packet also shows that
        /// the relay has handled the control packet.
        /// </summary>
        private PingPacket Ping(UdpClient peer, string guid, int sequence)
        {
            this.Send(peer, new PingPacket(guid, sequence).GetBytes());
            PingPacket echo = new PingPacket();
            echo.FromBytes(peer.Receive(ref this.anyEndpoint));
            return echo;
        }

        private static byte[] Control(byte command, string sourceGuid, string targetGuid)
        {
            // A control packet is its type byte and a command byte, followed by the source guid
            // and then the target guid, written as PacketReader writes them.
            List<byte> packet = new List<byte> { ControlPacket.Type, command };
            PacketReader.WriteGuid(packet, sourceGuid);
            PacketReader.WriteGuid(packet, targetGuid);
            return packet.ToArray();
        }

        /// <summary>
        /// A media packet starts with the type byte and the source guid, which is what the relay
        /// routes on, followed by the raw payload.
        /// </summary>
        private static byte[] Media(byte type, string sourceGuid, params byte[] payload)
        {
            List<byte> packet = new List<byte> { type };
            PacketReader.WriteGuid(packet, sourceGuid);
            packet.AddRange(payload);
            return packet.ToArray();
        }
    }
}
