/*
 * Runs a UDP relay that forwards media datagrams between clients identified by GUID strings. A
 * background thread receives on one port and dispatches each datagram by its first byte. Ping
 * packets record the endpoint each GUID last used and are echoed back. Control packets add or
 * remove a source-to-target route. Media packets are sent on to the endpoint of their source's
 * current target. A timer fires every 15 seconds and calls Enable again whenever the server has
 * closed itself, for example after repeated socket errors. EnableRouting and DisableRouting do
 * nothing until Enable has run.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using SimpleUdpMediaClient.Packets;
using SimpleUdpMediaClient.Util;
using SimpleUdpMediaClient;

namespace VelsaRio.Udp
{

    public class UdpMediaRelayServerCore
    {

        /// <summary>
        /// 15 * 1000 = 15000 ms, used as both the first delay and the period of the check timer.
        /// </summary>
        private long serverCheckInterval = 15 * 1000; // in ms 
        private int hostPort;
        private UdpClient serverClient;
        private IPEndPoint localIpendpoint;
        /// <summary>
        /// Receive overwrites this with the sender of each datagram. The handlers read it on the
        /// same thread to know who sent the datagram they are handling, so it is valid only for the
        /// current datagram.
        /// </summary>
        private IPEndPoint lastRemoteIpendpoint;

        /// <summary>
        /// Maps a source GUID to exactly one target GUID. Enabling a new route for the same source
        /// replaces the old target instead of adding a second one.
        /// </summary>
        private ConcurrentDictionary<string, string> guidSubscriptionDictionary;
        /// <summary>
        /// Maps a GUID to the endpoint its most recent ping came from; media for that GUID is sent
        /// there.
        /// </summary>
        private ConcurrentDictionary<string, IPEndPoint> addressTranslationDictionary;

        private Thread serveThread;
        private Timer serverCheckTimer;
        /// <summary>
        /// The receive loop runs while this is true; Close sets it false, and the timer calls
        /// Enable whenever it finds it false.
        /// </summary>
        private bool enabled = false;

        /// <summary>
        /// Counts consecutive SocketExceptions. A successful receive resets it to zero; Enable does
        /// not.
        /// </summary>
        private int socketRetryCount = 0;
        private int socketRetryLimit = 20;




        /// <summary>
        /// Public delegate field; every use checks it for null first, so having no listener is
        /// allowed.
        /// </summary>
        public StatusMessage StatusMessageEvent;


        /// <summary>
        /// No socket is opened here. IPAddress.Any with the given port is bound only when Enable
        /// creates the UdpClient.
        /// </summary>
        public UdpMediaRelayServerCore(int port)
        {
            this.hostPort = port;
            this.localIpendpoint = new IPEndPoint(IPAddress.Any, hostPort);
            this.lastRemoteIpendpoint = new IPEndPoint(IPAddress.Any, 0);
            this.guidSubscriptionDictionary = new ConcurrentDictionary<string, string>();
            this.addressTranslationDictionary = new ConcurrentDictionary<string, IPEndPoint>();
        }

        /// <summary>
        /// Start listening for packets
        /// </summary>
        public void Enable()
        {
            // already enabled
            if (this.enabled)
            {
                return;
            }

            // abort thread and timers if ran last time, needs to be done to prevent multiple instances
            if (this.serveThread != null && this.serveThread.ThreadState == ThreadState.Running)
            {
                // The old loop thread is interrupted before a replacement starts, so two loops do
                // not read the same socket.
                serveThread.Interrupt();
            }

            // bound first: while the port cannot be bound this throws, and the server stays disabled with its check timer
            this.serverClient = new UdpClient(this.localIpendpoint);

            // When Enable runs from the timer callback, this disposes the timer that is running
            // it; a new timer is created a few lines below.
            if (this.serverCheckTimer != null)
            {
                this.serverCheckTimer.Dispose();
            }
            

            // Set before the thread starts so the loop's while condition is true on its first
            // check.
            this.enabled = true;
            
            this.serveThread = new Thread(DatagramHandlerLoop);
            // Passing the interval twice gives a first tick after 15000 ms and then one every
            // 15000 ms.
            this.serverCheckTimer = new Timer(CheckServerStateEventHandler, null, this.serverCheckInterval, this.serverCheckInterval);

            this.serveThread.Start();
        }

        /// <summary>
        /// Cancel listening for packets
        /// </summary>
        public void Disable()
        {
            // The timer is disposed first so it cannot re-enable the server after Close. When the
            // loop calls Close directly, the timer is kept, and that is what lets the server
            // restart itself.
            if (this.serverCheckTimer != null)
            {
                this.serverCheckTimer.Dispose();
            }
            
            this.Close();
        }


        /// <summary>
        /// Stops listening for packets
        /// </summary>
        private void Close()
        {

            // Only a running thread is interrupted; one that has already ended or has not started
            // is left alone.
            if (this.serveThread != null && this.serveThread.IsAlive && this.serveThread.ThreadState == ThreadState.Running)
            {
                this.serveThread.Interrupt();
            }
            
            if (this.serverClient != null)
            {
                // Closing the socket makes a Receive blocked in the loop thread fail, and the loop
                // then leaves through one of its catch blocks.
                this.serverClient.Close();
            }

            this.enabled = false;
        }


        /// <summary>
        /// Enables the forwarding of Datagrams from SourceGuid to TargetGuid
        /// </summary>
        public void EnableRouting(String sourceGuid, String targetGuid)
        {
            // Ignored while disabled or when either GUID is null or empty. Unlike control packets,
            // this path does not need a ping from the source and does not reject a source equal to
            // its target.
            if (this.enabled && !string.IsNullOrEmpty(sourceGuid) && !string.IsNullOrEmpty(targetGuid))
            {
                this.SetRouting(sourceGuid, targetGuid, ControlPacket.CommandType.enableRouting);
            }
        }

        /// <summary>
        /// Disables the forwarding of Datagrams from SourceGuid to TargetGuid
        /// </summary>
        public void DisableRouting(String sourceGuid, String targetGuid)
        {
            if (this.enabled && !string.IsNullOrEmpty(sourceGuid) && !string.IsNullOrEmpty(targetGuid))
            {
                this.SetRouting(sourceGuid, targetGuid, ControlPacket.CommandType.disableRouting);
            }
        }


        //
        // AUXILIARY METHODS:
        //


        /// <summary>
        /// Checks if server is alive and opens its port, needed to counteract an unknown error on the SM5363 mcu
        /// </summary>
        private void CheckServerStateEventHandler(object state)
        {
            // Acts only when the server is disabled. An exception from Enable, such as the port
            // still being in use, is reported and retried on the next tick.
            if(!this.enabled)
            {
                try
                {
                    this.Enable();
                }
                catch(Exception e)
                {
                    if(this.StatusMessageEvent != null)
                    {
                        this.StatusMessageEvent("UdpMediaSercerCore Error:  "+e.ToString());
                    }
                    
                }

            }

            

        }

        /// <summary>
        /// Server Thread method to loop permanently for packets
        /// </summary>
        private void DatagramHandlerLoop()
        {
            // Each pass receives one datagram and handles it fully before the next Receive, so
            // datagrams are handled one at a time.
            while (this.enabled)
            {
                try
                {
                    // Receive blocks until a datagram arrives and writes the sender's endpoint
                    // into lastRemoteIpendpoint through the ref argument.
                    byte[] receivedData = serverClient.Receive(ref this.lastRemoteIpendpoint);
                    this.HandleReceivedDatagram(receivedData);

                    // re/setting retry counter if works
                    this.socketRetryCount = 0;
                }
                catch (ThreadInterruptedException)
                {
                    // The first three catch blocks behave the same: close the socket if that has
                    // not happened yet, then leave the loop for good.
                    if (this.enabled)
                    {
                        this.Close();
                    }

                    break;
                }
                catch (ThreadAbortException) // executes if .net forcefully shuts the thread down
                {
                    if (this.enabled)
                    {
                        this.Close();
                    }

                    break;
                }
                catch (ObjectDisposedException) // executes if a used object is disposed (server port probably not opened)
                {
                    if (this.enabled)
                    {
                        this.Close();
                    }
                    
                    break;
                }
                catch (SocketException) // executes if the socket gets corrupted, this is usually an unknown error with the server hardware
                {
                    // A SocketException after Close has set enabled to false is expected, so the
                    // loop simply ends.
                    if (!this.enabled) // if no longer enabled (expected from close)
                    {
                        break;
                    }

                    // With a limit of 20, the first 20 consecutive errors are retried and the 21st
                    // closes the server, leaving the restart to the check timer.
                    if(this.socketRetryCount >= this.socketRetryLimit)
                    {
                        this.Close();
                        break;
                    }
                    
                    this.socketRetryCount++;
                }
            }
        }



        /// <summary>
        /// Reads the first byte of the packet to determine type and calls handlers
        /// </summary>
        private void HandleReceivedDatagram(byte[] data)
        {
            // Null or empty datagrams are dropped without a reply.
            if (data != null && data.Length > 0)
            {

                 // The first byte names the packet type. Because duplicate case labels do not
                 // compile, ControlPacket.Type and PingPacket.Type must differ from 0, from 1 and
                 // from each other.
                 switch (data[0])
                 {
                    // MediaHeaderPacket
                    case 0: case 1:
                        this.HandleMediaPacket(data);
                        break;
                    // ControlPacket
                    case ControlPacket.Type:
                        this.HandleControlPacket(data);
                        break;
                    // PingPacket
                    case PingPacket.Type:
                        this.HandlePingPacket(data);
                        break;
                    // Datagrams with an unknown type byte are dropped silently.
                    default:
                        break;
                 }
            }

        }




        /// <summary>
        /// Converts and reads a ControlPacket and reads SourceGuid, TargetGuid and Command to configure guidSubscriptionDictionary
        /// </summary>
        private void HandleControlPacket(byte[] data) 
        {
            try
            {
                ControlPacket controlPacket = new ControlPacket();
                // A malformed packet makes FromBytes throw ArgumentException, which the catch at
                // the end of this method turns into a silent drop.
                controlPacket.FromBytes(data);

               

                // only the endpoint that last pinged with the source guid may route that guid's media
                IPEndPoint sourceEndpoint;
                // A route change is accepted only if both GUIDs are set and differ, the source
                // GUID has pinged before, and this datagram came from the exact endpoint stored
                // for that GUID. A client must therefore ping before its control packets take
                // effect.
                if (!string.IsNullOrEmpty(controlPacket.SourceGuid) && !string.IsNullOrEmpty(controlPacket.TargetGuid)
                    && controlPacket.TargetGuid != controlPacket.SourceGuid
                    && this.addressTranslationDictionary.TryGetValue(controlPacket.SourceGuid, out sourceEndpoint)
                    && this.lastRemoteIpendpoint.Equals(sourceEndpoint))
                {
                    // Any command is passed on; SetRouting changes nothing for commands other than
                    // enable and disable.
                    this.SetRouting(controlPacket.SourceGuid, controlPacket.TargetGuid, controlPacket.Command);
                }
            }
            // invalid packet
            catch(ArgumentException) {}

        }


        /// <summary>
        /// Adds or removes a entry to/from the guidSubscriptionDictionary
        /// </summary>
        private void SetRouting(string fromGuid, string toGuid, ControlPacket.CommandType command)
        {
            // foundGuid exists only to satisfy the out parameter of TryRemove; its value is never
            // read.
            string foundGuid = "";

            if (this.StatusMessageEvent != null)
            {
                // Every call is reported, including commands that neither branch below handles.
                this.StatusMessageEvent("UdpMediaSercerCore " + command.ToString() + " " + fromGuid + " " + toGuid);
            }

            // set route
            if (command == ControlPacket.CommandType.enableRouting)
            {
                // AddOrUpdate stores toGuid whether or not the source already had a route, so the
                // latest enable wins.
                this.guidSubscriptionDictionary.AddOrUpdate(fromGuid, toGuid, (k, oldV) => toGuid);
            }

            // remove route
            if (command == ControlPacket.CommandType.disableRouting)
            {
                // The route is removed by source GUID alone, whatever its current target is;
                // toGuid is used only in the status message above.
                this.guidSubscriptionDictionary.TryRemove(fromGuid, out foundGuid);
            }
        }


        /// <summary>
        /// Decodes a ping, gives it back, creates or updates address translation table
        /// </summary>
        private void HandlePingPacket(byte[] data)
        {
            try
            {
                PingPacket pingPacket = new PingPacket();
                pingPacket.FromBytes(data);

                // A ping without a source GUID adds no table entry and gets no echo.
                if (pingPacket.SourceGuid != null && pingPacket.SourceGuid.Length > 0)
                {
                   
                    /// ADDRESS TRANSLATION
                    IPEndPoint oldUserEndpoint = null;
                    // The result decides between refreshing an existing entry and adding a new
                    // one; both paths store a fresh copy of the sender's endpoint.
                    bool guidExists = this.addressTranslationDictionary.TryGetValue(pingPacket.SourceGuid, out oldUserEndpoint);
              
                    // if already in, but older, update
              

                    if (guidExists && oldUserEndpoint != null)
                    {
                        // The stored entry is replaced only when the address or the port appears
                        // to differ from the current sender.
                        if (oldUserEndpoint.Address != this.lastRemoteIpendpoint.Address || oldUserEndpoint.Port != this.lastRemoteIpendpoint.Port)
                        {
                            /// for lock safety, using a new IPEndPoint

                            IPEndPoint userEndpoint = new IPEndPoint(this.lastRemoteIpendpoint.Address, this.lastRemoteIpendpoint.Port);
                          
                     
                            // The lambda returns the new endpoint, so an entry written by another
                            // thread in the meantime is overwritten as well.
                            this.addressTranslationDictionary.AddOrUpdate(pingPacket.SourceGuid, userEndpoint, (k, old) => userEndpoint);

                        }
                    }
                    // ADD
                    else
                    {
                     /// for lock safety, using a new IPEndPoint

                     IPEndPoint userEndpoint = new IPEndPoint(this.lastRemoteIpendpoint.Address, this.lastRemoteIpendpoint.Port);


                     // A first ping from a GUID creates its entry, which makes that GUID reachable
                     // as a media target and lets it issue control packets.
                     this.addressTranslationDictionary.AddOrUpdate(pingPacket.SourceGuid, userEndpoint, (k, old) => userEndpoint);

                    }

                    /// PING
                    /// client updates every X seconds on joined box / media view
                    PingPacket returnPacket = new PingPacket(pingPacket.SourceGuid, pingPacket.Sequence);
                    // The reply repeats the client's GUID and sequence number, so the client can
                    // match it to the ping it sent.
                    byte[] returnData = returnPacket.GetBytes();
                    // The echo goes to the endpoint the ping came from, not to the stored table
                    // entry.
                    this.serverClient.Send(returnData, returnData.Length, this.lastRemoteIpendpoint);
                }


               
            }
            // invalid packet
            catch (ArgumentException) { }
        }

       
        /// <summary>
        /// Reads the packet for SourceGuid, checks this SourceGuid against the guidSubscriptionDictionary, sends the data to the IPEndpoint on the matching
        /// TargetGuid when found
        /// </summary>
        private void HandleMediaPacket(byte[] data)
        {
            try
            {
                String sourceGuid = null;

                // sender is the media view user
                if (data[0] == 0) 
                {
                    // Type 0 is parsed as a header packet to get its source GUID.
                    MediaHeaderPacket mediaHeaderPacket = new MediaHeaderPacket();
                    mediaHeaderPacket.FromBytes(data);

                    if (mediaHeaderPacket.SourceGuid != null && mediaHeaderPacket.SourceGuid.Length > 0)
                    {
                        sourceGuid = mediaHeaderPacket.SourceGuid;
                    }
                }
                // sender is a mobile client
                if (data[0] == 1)
                {
                    // Type 1 uses the continuation layout, which also carries a source GUID.
                    MediaContinuationPacket mediaContinuationPacket = new MediaContinuationPacket();
                    mediaContinuationPacket.FromBytes(data);

                    if (mediaContinuationPacket.SourceGuid != null && mediaContinuationPacket.SourceGuid.Length > 0)
                    {
                        sourceGuid = mediaContinuationPacket.SourceGuid;
                    }
                    
                }


                string targetGuid;
                IPEndPoint targetIpEndpoint;

                // check if there is something to send to
                if (sourceGuid != null && this.guidSubscriptionDictionary.TryGetValue(sourceGuid, out targetGuid))
                {
                    // check if receiver reported lately and has an address
                    if (targetGuid != null && this.addressTranslationDictionary.TryGetValue(targetGuid, out targetIpEndpoint))
                    {
                        // send
                        if (targetIpEndpoint != null)
                        {
                            // The datagram is relayed byte for byte to the target's last pinged
                            // endpoint.
                            this.serverClient.Send(data, data.Length, targetIpEndpoint);
                        }
                    }
                }
            }
            // invalid packet
            catch (ArgumentException) { }
        }
        
      

    }
}
