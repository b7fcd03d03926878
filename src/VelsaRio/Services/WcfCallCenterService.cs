/*
 * Exposes the call-center side of the WCF service. Every operation first rejects null reference
 * arguments with a FaultException of ParameterFault, which reaches the client as a typed fault.
 * Otherwise it hands the call unchanged to the CallCenterController singleton, which holds all
 * state shared between sessions. Connect and Reconnect also pass the caller's callback channel, so
 * the controller can later push connection lists, media and measurement data through
 * IWcfCallCenterCallback. Later operations take a CallCenterConnectionDto, the type Connect
 * returns, to identify the caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VelsaRio.Model.Transfer;
using VelsaRio.Model.Business;
using VelsaRio.Controllers;
using VelsaRio.Services.Exceptions;

namespace VelsaRio.Services
{
    /// <summary>
    /// PerSession gives each client session its own service instance. Multiple concurrency lets
    /// calls within one session run in parallel, so the instance keeps no mutable state of its own.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfCallCenterService : IWcfCallCenterService
    {
        /// <summary>
        /// Every session's instance gets the same controller through Instance, so all call-center
        /// clients see one shared set of connections.
        /// </summary>
        private readonly CallCenterController callCenterController;

        /// <summary>
        /// The channel is looked up on each access from the current OperationContext, so it gives
        /// the caller's channel only while a service operation is running.
        /// </summary>
        private IWcfCallCenterCallback Callback
        {
            get
            {
                // OperationContext.Current belongs to the incoming call on the current thread, so
                // reading this property from a timer or a background thread would not find the
                // caller.
                return OperationContext.Current.GetCallbackChannel<IWcfCallCenterCallback>();
            }
        }    

        public WcfCallCenterService()
        {
            this.callCenterController = CallCenterController.Instance;  
        }

        /// <summary>
        /// authentification, connection is added to the currentConnectionsList on success
        /// </summary>
        public CallCenterConnectionDto Connect(UserCredentialsDto credentials)
        {
            // No null check here: credentials go straight to the controller, which also receives
            // the callback channel to use for later pushes to this client.
            return this.callCenterController.CallCenterClientConnects(credentials, this.Callback);
        }

        /// <summary>
        /// Reconnection Enables Rejoin
        /// </summary>
        public void Reconnect(CallCenterConnectionDto user)
        {
            // Reconnect needs the connection object from an earlier Connect; a null object fails
            // here before the controller or the callback channel is touched.
            if (user == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User connection cannot be null."));
                throw fe;
            }

            // The callback channel is read again on reconnect, so the controller receives the
            // channel of the session that is now calling.
            this.callCenterController.CallCenterClientReconnects(user, this.Callback);
        }

        /// <summary>
        /// removes the connection from the currentConnectionsList
        /// </summary>
        public void Disconnect(CallCenterConnectionDto user)
        {
            if (user == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User connection cannot be null."));
                throw fe;
            }

            // Disconnect passes no callback channel; the controller works from the connection
            // object alone.
            this.callCenterController.CallCenterClientDisconnects(user);
        }

        /// <summary>
        /// returns all connections with state in (InProgress, Hold, InTransfer)
        /// </summary>
        public List<ConnectionDto> GetActiveConnections(CallCenterConnectionDto user)
        {
            if (user == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User connection cannot be null."));
                throw fe;
            }

            // The list is returned exactly as the controller builds it; the service does no
            // filtering.
            return this.callCenterController.ClientGetActiveConnections(user);
        }

        public void OpenConnectionForProcessing(CallCenterConnectionDto user, ConnectionDto connection)
        {
            // Both the calling user and the connection to open must be present; which connection
            // is picked and its state change are left to the controller.
            if (user == null || connection == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }

            this.callCenterController.ClientOpenConnectionForProcessing(user, connection);
        }

        /// <summary>
        /// removes the old connection from the currentConnectionsList and moves it to the userconnections of the new connection
        /// </summary>
        public void TransferConnection(CallCenterConnectionDto user, List<CallCenterConnectionDto> targetCallCenterConnections)
        {
            // Only a null target list is rejected; an empty list, or null entries inside it, pass
            // through to the controller.
            if (user == null || targetCallCenterConnections == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }

            //targetCallCenterConnections are users to whom the requested connection should be transfered to
            this.callCenterController.ClientTransferOpenConnection(user, targetCallCenterConnections);
        }

        public void SetConnectionPriority(CallCenterConnectionDto user, ConnectionDto connection)
        {
            if (user == null || connection == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }

            // The new priority travels inside the connection object itself; there is no separate
            // priority argument.
            this.callCenterController.ClientSetConnectionPriority(user, connection);
        }

        /// <summary>
        /// Puts the connection on hold
        /// </summary>
        public void MoveConnectionToHold(CallCenterConnectionDto user, ConnectionDto connection)
        {
            if (user == null || connection == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }

            // The null check is the only validation in the service; whether the connection may be
            // put on hold is left to the controller.
            this.callCenterController.ClientRequestPutOpenConnectionOnHold(user, connection);
        }


        /// <summary>
        /// Marks the connection as processed
        /// </summary>
        public void MarkProcessedCloseConnection(CallCenterConnectionDto user, ConnectionDto connection)
        {
            if (user == null || connection == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }

            // Like the other connection operations, this forwards both objects unchanged after the
            // null check.
            this.callCenterController.ClientRequestMarkProcessedCloseOpenConnection(user, connection);
        }


        public void RequestRemoteAction(CallCenterConnectionDto user, ConnectionDto connection, RemoteActionDto action)
        {
            // action is an enum value and cannot be null, so only user and connection are checked.
            if (user == null || connection == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User or target connection cannot be null."));
                throw fe;
            }
            
            this.callCenterController.ClientRequestRemoteAction(user, connection, action);
        }

        public void RequestMediaUpstreaming(CallCenterConnectionDto user, ConnectionDto connection, MediaConfigurationDto mediaConfiguration)
        {
            // All three arguments are required; a null configuration fails here before its own
            // check could run.
            if (user == null || connection == null || mediaConfiguration == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, configuration or target connection cannot be null."));
                throw fe;
            }

            // This is the only operation that validates an argument's content, not just its
            // presence, and the check runs before the controller is called.
            mediaConfiguration.PerformConstraintCheck();

            this.callCenterController.ClientRequestMediaUpstreaming(user, connection, mediaConfiguration);
        }

        /// <summary>
        /// triggers callback to demand a stream download from the mediaserver (currently the mobile client streams up)
        /// </summary>
        public void RequestMediaDownstreaming(CallCenterConnectionDto user, ConnectionDto connection, string mediaUrl)
        {
            // Only a null URL is rejected; an empty or malformed URL string is passed on to the
            // controller.
            if (user == null || connection == null || mediaUrl == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, url or target connection cannot be null."));
                throw fe;
            }

            this.callCenterController.ClientRequestMediaDownstreaming(user, connection, mediaUrl);
        }

        public void RequestStartMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            // The instrument object says which measurement device to start; a null device is
            // rejected along with the other arguments.
            if (user == null || connection == null || measurementDevice == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, device or target connection cannot be null."));
                throw fe;
            }

            this.callCenterController.ClientRequestStartMeasurement(user, connection, measurementDevice);
        }

        public void RequestStopMeasurement(CallCenterConnectionDto user, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            // Uses the same checks as the start request, so both arguments must describe the same
            // instrument object shape.
            if (user == null || connection == null || measurementDevice == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, device or target connection cannot be null."));
                throw fe;
            }

            this.callCenterController.ClientRequestStopMeasurement(user, connection, measurementDevice);
        }

        public void SendTextMessage(CallCenterConnectionDto user, ConnectionDto connection, TextMessageDto textMessage)
        {
            // The message object is forwarded whole; its content is not inspected here.
            if (user == null || connection == null || textMessage == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, message or target connection cannot be null."));
                throw fe;
            }

            this.callCenterController.ClientSendTextMessage(user, connection, textMessage);
        }

        /// <summary>
        /// For debug purposes.
        /// </summary>
        public Boolean UploadMediaSegment(CallCenterConnectionDto user, MediaInformationDto mediaInfo, byte[] mediaData)
        {
            // The user, the segment description and the raw bytes are all required; the segment is
            // not tied to any ConnectionDto.
            if (user == null || mediaInfo == null || mediaData == null)
            {
                FaultException<ParameterFault> fe = new FaultException<ParameterFault>(new ParameterFault("User, message or target connection cannot be null."));
                throw fe;
            }

            // The Boolean comes straight from the controller; the service adds no meaning of its
            // own.
            return this.callCenterController.ClientUploadedMediaSegment(user, mediaInfo, mediaData);
        }

        /// <summary>
        /// Pings the service - needed to keep service running in long connection phase.
        /// </summary>
        public int Ping(int pingSequence)
        {
            // Echoes the caller's number so it can match the reply to its request: Ping(7) returns
            // 7. No controller or session state is touched.
            return pingSequence;
        }
    }
}
