/*
 * Stands in for a call-centre client. It implements the duplex callback contract and registers
 * itself with CallCenterController, so the server's pushes land in memory. Connection updates,
 * media and measurements each go into their own list under that list's lock, and tests read them
 * back as snapshot copies. Every Begin method finishes its work at once and calls the callback
 * before returning. Fails makes the media callback throw as a faulted channel would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using VelsaRio.Controllers;
using VelsaRio.Model.Transfer;
using VelsaRio.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelsaRio.Tests
{
    /// <summary>
    /// A call centre connected in-process through CallCenterController, as WcfCallCenterService
    /// connects it, recording what the server calls back.
    /// </summary>
    public class RecordingCallCenter : IWcfCallCenterCallback
    {
        /// <summary>
        /// Updates are only ever appended; a connection's current state is the last entry carrying
        /// its guid.
        /// </summary>
        private readonly List<ConnectionDto> updates = new List<ConnectionDto>();
        private readonly List<byte[]> media = new List<byte[]>();
        private readonly List<byte[]> measurements = new List<byte[]>();

        public CallCenterConnectionDto User { get; private set; }

        public static RecordingCallCenter Connect(string userName)
        {
            RecordingCallCenter callCenter = new RecordingCallCenter();
            // The controller returns the user's connection DTO, and its guid is how the services
            // know this call centre afterwards.
            callCenter.User = CallCenterController.Instance.CallCenterClientConnects(new UserCredentialsDto { UserName = userName }, callCenter);
            return callCenter;
        }

        /// <summary>
        /// The connection of that guid as the last update pushed to this call centre shows it, null when none came.
        /// </summary>
        public ConnectionDto LastUpdateOf(string connectionGuid)
        {
            lock (this.updates)
            {
                return this.updates.LastOrDefault(c => c.ConnectionGuid == connectionGuid);
            }
        }

        /// <summary>
        /// When set, media pushed to this call centre fails as on a faulted channel.
        /// </summary>
        public bool Fails { get; set; }

        public List<byte[]> Media
        {
            // Copies are returned under the lock, so a test can walk them while callbacks keep
            // adding.
            get { lock (this.media) { return this.media.ToList(); } }
        }

        public List<byte[]> Measurements
        {
            get { lock (this.measurements) { return this.measurements.ToList(); } }
        }

        public IAsyncResult BeginActiveConnectionsUpdated(List<ConnectionDto> updatedConnections, AsyncCallback callback, object asyncState)
        {
            lock (this.updates)
            {
                this.updates.AddRange(updatedConnections);
            }

            return Completed(callback);
        }

        public void EndActiveConnectionsUpdated(IAsyncResult result)
        {
        }

        public IAsyncResult BeginAudioVideoReceived(string sourceGuid, MediaInformationDto mediaInfo, byte[] mediaData, AsyncCallback callback, object asyncState)
        {
            // The throw comes before anything is recorded, so media pushed while failing never
            // shows up in Media.
            if (this.Fails)
            {
                throw new CommunicationObjectFaultedException();
            }

            lock (this.media)
            {
                this.media.Add(mediaData);
            }

            return Completed(callback);
        }

        public void EndAudioVideoReceived(IAsyncResult result)
        {
        }

        public IAsyncResult BeginMeasurementDataReceived(string sourceGuid, MeasurementInstrumentDto instrument, byte[] measurementData, AsyncCallback callback, object asyncState)
        {
            lock (this.measurements)
            {
                this.measurements.Add(measurementData);
            }

            return Completed(callback);
        }

        public void EndMeasurementDataReceived(IAsyncResult result)
        {
        }

        /// <summary>
        /// The callback runs right away with an already completed task. The result is ready before
        /// Begin returns, and the End methods have nothing left to collect.
        /// </summary>
        private static IAsyncResult Completed(AsyncCallback callback)
        {
            Task<bool> done = Task.FromResult(true);
            callback(done);
            return done;
        }
    }
}
