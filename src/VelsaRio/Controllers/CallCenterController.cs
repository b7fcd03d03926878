/*
 * A process-wide singleton that keeps call center client sessions in a concurrent dictionary keyed
 * by connection guid. It hands their requests to ConnectionController, and media uploads to
 * DataTransferController. A client first calls CallCenterClientConnects, which creates the guid
 * and returns a Dto. Every later call passes that Dto back, and GetExistingCallConnection resolves
 * it to the stored session or raises a WCF fault. Sessions are never removed here: disconnects and
 * faults only set IsInactive, and a reconnect clears the flag and replaces the callback channel.
 */
using VelsaRio.Model.Business;
using VelsaRio.Model.Transfer;
using VelsaRio.Services;
using VelsaRio.Services.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web;

namespace VelsaRio.Controllers
{
    public class CallCenterController
    {
        #region Singleton members

        /// <summary>
        /// Lazy with its default mode is thread-safe, so the private constructor runs at most once,
        /// on the first read of Instance.
        /// </summary>
        private static readonly Lazy<CallCenterController> instance = new Lazy<CallCenterController>(() => new CallCenterController());
        public static CallCenterController Instance { get { return instance.Value; } }
        /// <summary>
        /// Maps ConnectionGuid to a session. Entries are added or overwritten but never removed in
        /// this class, so inactive sessions stay and can be resumed.
        /// </summary>
        private readonly ConcurrentDictionary<String, CallCenterConnection> callCenterConnections = new ConcurrentDictionary<String, CallCenterConnection>();
        private ConnectionController connectionController;
        private DataTransferController datatransferController;

        /// <summary>
        /// Building this singleton also reads the ConnectionController and DataTransferController
        /// instances, so those are created here if they do not exist yet.
        /// </summary>
        private CallCenterController()
        {
            connectionController = ConnectionController.Instance;
            datatransferController = DataTransferController.Instance;
        }
        /// <summary>
        /// Client connects with his user credentials. Automatically a callcenter connection is created and stored
        /// for future requests.
        /// </summary>
        /// <param name="clientCredentials"></param>
        /// <param name="clientCallbackChannel"></param>
        /// <returns> CallCenterConnectionDto</returns>
        public CallCenterConnectionDto CallCenterClientConnects(UserCredentialsDto clientCredentials, IWcfCallCenterCallback clientCallbackChannel)
        {
            //Create Connection and store.
            String guid = connectionController.GetNewGuidStrig();
            // The session receives this controller, so it can call back into it.
            CallCenterConnection connection = new CallCenterConnection(this);
            connection.ClientCallbackChannel = clientCallbackChannel;
            connection.UserName = clientCredentials.UserName;
            connection.Password = clientCredentials.Password;
            connection.ConnectionGuid = guid;

            // A fresh guid normally just adds the entry. If the key already exists, the update
            // delegate replaces the old session with the new one.
            callCenterConnections.AddOrUpdate(connection.ConnectionGuid,
                connection,
                (k, oldV) => { return connection; });

            // The returned Dto carries ConnectionGuid, which the client must send with every later
            // call to be recognised.
            CallCenterConnectionDto connectionDto = AutoMapper.Mapper.Map<CallCenterConnectionDto>(connection);

            return connectionDto;
        }

        public List<ConnectionDto> ClientGetActiveConnections(CallCenterConnectionDto client)
        {
            // The result is discarded; the lookup runs only so that an unknown client gets a fault
            // instead of the list.
            this.GetExistingCallConnection(client);

            List<ConnectionDto> serializedConnections = connectionController.getAllActiveConnections();
            return serializedConnections;
        }

        /// <summary>
        /// Iterates over the active Callcenter connections and push to their pushmomentum the updated connections.
        /// </summary>
        /// <param name="updatedConnections"></param>
        public void PublishUpdatedActiveConnections(List<ConnectionDto> updatedConnections)
        {
            // Enumerating ConcurrentDictionary.Values works on a snapshot. Sessions added during
            // the loop may miss this update, and concurrent changes cannot break the loop.
            foreach (CallCenterConnection connection in callCenterConnections.Values)
            {
                //Push all updated connections to all call center connections
                if (!connection.IsInactive)
                {
                    // Every active session receives the same list instance.
                    connection.PushUpdatedConnections(updatedConnections);
                }
            }
        }

        /// <summary>
        /// Client has reconnected after a fault
        /// </summary>
        /// <param name="user"></param>
        /// <param name="callback"></param>
        public void CallCenterClientReconnects(CallCenterConnectionDto user, IWcfCallCenterCallback callback)
        {
            // Reconnecting works only while the guid is still in the dictionary. Because entries
            // are never removed here, a client that disconnected can resume with its old Dto.
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);

            // The new channel is set before the session is reactivated, so the next publish after
            // the flag clears uses the live callback.
            existingConnection.ClientCallbackChannel = callback;

            if (existingConnection.IsInactive)
            {
                existingConnection.IsInactive = false;
            }
        }

        /// <summary>
        /// Called when callcenter client is closed
        /// </summary>
        /// <param name="user"></param>
        public void CallCenterClientDisconnects(CallCenterConnectionDto user)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            // The session is marked inactive before ConnectionController is notified, which stops
            // further pushes to it.
            existingConnection.IsInactive = true;
            connectionController.CallCenterClientHasDisconnected(existingConnection);
        }

        /// <summary>
        /// Called when callcenter client connection is faulted
        /// </summary>
        /// <param name="user"></param>
        public void CallCenterClientConnectionFaulted(CallCenterConnection user)
        {
            user.IsInactive = true;
            connectionController.CallCenterClientHasDisconnected(user);
        }

        /// <summary>
        /// Forwards the request to the connectionmanager to open a call for a client. 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="emergencyConnection"></param>
        public void ClientOpenConnectionForProcessing(CallCenterConnectionDto user, ConnectionDto emergencyConnection)
        {
            // This method and the ones below follow the same pattern: resolve the caller's
            // session, then forward it with the other arguments unchanged to ConnectionController.
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientOpenConnectionForProcessing(existingConnection, emergencyConnection);
        }

        public void ClientTransferOpenConnection(CallCenterConnectionDto user, List<CallCenterConnectionDto> targetCallCenterConnections)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            // Each target is resolved before anything is forwarded. If any target guid is unknown,
            // the fault is thrown and no transfer request reaches ConnectionController.
            List<CallCenterConnection> targetConnections = targetCallCenterConnections.ConvertAll(this.GetExistingCallConnection);
            connectionController.CallCenterClientTransferOpenConnections(existingConnection, targetConnections);
        }

        public void ClientSetConnectionPriority(CallCenterConnectionDto user, ConnectionDto connection)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientChangePriority(existingConnection, connection);
        }

        public void ClientRequestPutOpenConnectionOnHold(CallCenterConnectionDto user, ConnectionDto connection)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientPutOpenOnHold(existingConnection, connection);
        }

        public void ClientRequestMarkProcessedCloseOpenConnection(CallCenterConnectionDto user, ConnectionDto connection)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientMarkOpenProcessedClose(existingConnection, connection);
        }

        public void ClientRequestRemoteAction(CallCenterConnectionDto user, ConnectionDto connection, RemoteActionDto action)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientRequestRemoteAction(existingConnection, connection, action);
        }

        public void ClientRequestMediaUpstreaming(CallCenterConnectionDto user, ConnectionDto connection, MediaConfigurationDto mediaConfiguration)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientRequestMediaUpstreaming(existingConnection, connection, mediaConfiguration);
        }

        public void ClientRequestMediaDownstreaming(CallCenterConnectionDto user, ConnectionDto connection, String mediaUrl)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientRequestMediaDownstreaming(existingConnection, connection, mediaUrl);
        }

        public void ClientRequestStartMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientRequestStartMeasurement(existingConnection, connection, measurementDevice);
        }

        public void ClientSendTextMessage(CallCenterConnectionDto user, ConnectionDto connection, TextMessageDto textMessage)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientSendTextMessage(existingConnection, connection, textMessage);
        }

        public void ClientRequestStopMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            CallCenterConnection existingConnection = this.GetExistingCallConnection(user);
            connectionController.CallCenterClientRequestStopMeasurement(existingConnection, connection, measurementDevice);
        }

        /// <summary>
        /// Client-> Server with mediadata. 
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="mediaData"></param>
        /// <returns></returns>
        public Boolean ClientUploadedMediaSegment(CallCenterConnectionDto user, MediaInformationDto mediaInfo, byte[] mediaData)
        {
            // No session lookup happens here. The Dto goes straight to DataTransferController, and
            // its Boolean result is returned unchanged.
            return datatransferController.PublishCallCenterClientAudioVideo(user, mediaInfo, mediaData);
        }

        #endregion

        #region utility members, inneraccessible by webservice
        /// <summary>
        /// A null connectionDto causes a NullReferenceException. A null ConnectionGuid makes
        /// TryGetValue throw ArgumentNullException rather than the fault below.
        /// </summary>
        private CallCenterConnection GetExistingCallConnection(CallCenterConnectionDto connectionDto)
        {
            CallCenterConnection existingConnection;
            if (callCenterConnections.TryGetValue(connectionDto.ConnectionGuid, out existingConnection))
            {
                return existingConnection;
            }
            else
            {
                // A typed FaultException reaches the WCF client as a declared ConnectionFault and,
                // unlike other exceptions, does not fault the channel.
                throw new FaultException<ConnectionFault>(new ConnectionFault("Provided call center connection does not exist"));
            }
        }
        #endregion
    }
}
