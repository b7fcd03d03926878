/*
 * Keeps the server's in-memory registry of mobile emergency connections and brokers every change
 * between mobile clients and call center clients. A mobile client calls MobileClientConnected once
 * to get a guid, then passes that guid to every later update. Call center clients pass a
 * ConnectionDto, and its ConnectionGuid is looked up the same way. Each operation fetches the
 * shared Connection through GetExistingEmergencyConnection, changes it in place, and publishes a
 * one-item ConnectionDto list, either through the call center controller or only to the attached
 * handlers. A connection is Arrived until a handler opens it (InProgress), goes to Hold when its
 * last handler leaves, and becomes Processed when closed, after which most updates are refused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using AutoMapper;
using VelsaRio.Model.Business;
using VelsaRio.Model.Transfer;
using VelsaRio.Services.Exceptions;
using Microsoft.AspNet.SignalR;

namespace VelsaRio.Controllers
{
    /// <summary>
    /// Connection objects are shared references held in activeConnections, so a change made by one
    /// method is seen by every later lookup of the same guid.
    /// </summary>
    public class ConnectionController
    {

        // Singleton boilerplate
        private static readonly Lazy<ConnectionController> instance = new Lazy<ConnectionController>(() => new ConnectionController());
        /// <summary>
        /// Lazy builds the single instance on first read of Instance, running the private
        /// constructor exactly once.
        /// </summary>
        public static ConnectionController Instance { get { return instance.Value; } }

        // Brokers
        private MobileClientController mobileClientController { get { return mobileControllerAttribute ?? (mobileControllerAttribute = MobileClientController.Instance); } }
        /// <summary>
        /// These properties fetch the other controllers' Instance on first use and cache it in the
        /// backing fields below, so constructing this controller does not construct them.
        /// </summary>
        private CallCenterController callCenterController { get { return callCenterControllerAttribute ?? (callCenterControllerAttribute = CallCenterController.Instance); } }
        private DataTransferController dataTransferController { get { return dataTransferControllerAttribute ?? (dataTransferControllerAttribute = DataTransferController.Instance); } }
        private DatabaseController databaseController;
        private MobileClientController mobileControllerAttribute;
        private CallCenterController callCenterControllerAttribute;
        private DataTransferController dataTransferControllerAttribute;


        /// <summary>
        /// Registry keyed by ConnectionGuid; entries are added only in MobileClientConnected and
        /// this class never removes them, so Processed connections stay and are still returned by
        /// getAllActiveConnections.
        /// </summary>
        private readonly ConcurrentDictionary<string, Connection> activeConnections = new ConcurrentDictionary<string, Connection>();


        // initialize some stuff
        private ConnectionController()
        {
            this.databaseController = DatabaseController.Instance;
            // Mappings must exist before any Mapper.Map call in this class; every such call runs
            // on the instance, so it always comes after this constructor.
            AutomapperInitialization.initializeAutomapperMappings();
        }

        /// <summary>
        /// Returns Guid.ToString() of a fresh random guid; the loop repeats only if Guid.Empty came
        /// back, so Guid.Empty is never handed out as a connection key.
        /// </summary>
        public string GetNewGuidStrig()
        {
            Guid guid;
            do
            {
                guid = Guid.NewGuid();
            } while (guid == Guid.Empty);



            return guid.ToString();
        }

        /// Called when a mobile client establishes a
        /// connection with the server, initializes new emergency connection
        /// Mobile client guid
        public string MobileClientConnected(string transportId)
        {
            // Two ids are kept: the new guid is the registry key the client must send back, while
            // transportId is the address MobileClientController uses to reach the device, and it
            // may change on reconnect.
            Connection emergencyConnection = new Connection(this.mobileClientController, this.GetNewGuidStrig(), transportId);

            // Every new connection starts Urgent and Arrived, stamped with the server's local
            // time; either side can change the priority later.
            emergencyConnection.ConnectionPriority = ConnectionPriority.Urgent;
            emergencyConnection.ArrivalTime = DateTime.Now;
            emergencyConnection.ConnectionState = ConnectionState.Arrived;
            // If the guid were already present, AddOrUpdate replaces the old entry with this one
            // instead of throwing.
            activeConnections.AddOrUpdate(emergencyConnection.ConnectionGuid, emergencyConnection, (k, oldV) => emergencyConnection);

            // A brand new connection has no attached handlers yet, so it is announced through the
            // call center controller rather than through
            // PublishUpdateConnectonToAttachedCallCenterClients.
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { emergencyConnection }));
            
            return emergencyConnection.ConnectionGuid;
        }




        /// Called when a client reconnects to the server after disconnect/ or server was restarted.
        /// Updates the transportId for connection
        /// Already created connection guid
        public void MobileClientReconnected(string guid, string transportId)
        {
            Connection connection;

            // An unknown guid is ignored silently here, whereas the update methods throw a
            // ConnectionFault for it.
            if (activeConnections.TryGetValue(guid, out connection))
            {
                // The transport id is replaced before the state check, so even a Processed
                // connection follows the new address; only unprocessed ones get their disconnected
                // flag cleared and are republished.
                connection.TransportId = transportId;
                if (connection.ConnectionState != ConnectionState.Processed)
                {
                    connection.clientDisconnected = false;
                    this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { connection }));
                }
            }


        }

        /// Called when a mobile client connection is lost.
        /// Active connection guid
        public void MobileClientDisconnected(string guid)
        {
            Connection connection;
            
            // An unknown guid is ignored silently.
            if (activeConnections.TryGetValue(guid, out connection))
            {
                // update connection only if not yet processed
                if (connection.ConnectionState != ConnectionState.Processed)
                {
                    // While this flag is set, CheckConnectionNotProcessedHasHandler rejects every
                    // handler command that passes checkHasDisconnected as true, until
                    // MobileClientReconnected clears it.
                    connection.clientDisconnected = true;
                    this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { connection }));
                }
            }
        }

        /// Called when a mobile client updates its location information.
        /// Active connection guid
        /// Updated location information dto
        public void MobileClientUpdatedLocation(string guid, LocationInformationDto location)
        {
            // GetExistingEmergencyConnection throws ConnectionFault for an unknown guid, and the
            // Processed check below throws TargetStateFault; the other mobile update methods
            // follow the same two steps.
            Connection connection = this.GetExistingEmergencyConnection(guid);


            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            // Locations are appended, so the full history is kept, and the change is announced
            // through the call center controller instead of only to attached handlers.
            connection.LocationInformation.Add(AutoMapper.Mapper.Map<LocationInformationDto, LocationInformation>(location));
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { connection }));
        }

        /// Called when a mobile client updates its personal information.
        /// Active connection guid
        /// Updated personal information dto
        public void MobileClientUpdatedPersonalInfo(string guid, PersonalInformationDto personal)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            // The whole personal information object is replaced, and only attached handlers are
            // told.
            connection.PersonalInformation = AutoMapper.Mapper.Map<PersonalInformationDto, PersonalInformation>(personal);
            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when a mobile client updates its device information.
        /// Active connection guid
        /// Updated device information dto
        public void MobileClientUpdatedMobileDeviceInfo(string guid, MobileDeviceInformationDto device)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            MobileDeviceInformation info = AutoMapper.Mapper.Map<MobileDeviceInformationDto, MobileDeviceInformation>(device);

            // Set after mapping, so the stored time is always the server's local time of receipt.
            info.ArrivalTime = DateTime.Now;

            // Device reports are appended, keeping one entry per update.
            connection.MobileDeviceInformation.Add(info);
            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when a mobile client updates No Sound in regards of the request /n
        /// eighter muting/ unmuting
        /// Active connection guid
        /// Updated requested no sound
        public void MobileClientUpdatedNoSoundStatus(string guid, bool noSound)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            // Only the flag is stored; nothing is sent to the device here.
            connection.RequestedNoSound = noSound;

            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when a mobile client updates emergency connection priority
        /// Active connection guid
        /// Updated emergency connection priority
        public void MobileClientUpdatedConnectionPriority(string guid, ConnectionPriorityDto priority)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            // Priority changes go through the call center controller, like arrivals and location
            // updates, not only to attached handlers.
            connection.ConnectionPriority = AutoMapper.Mapper.Map<ConnectionPriorityDto, ConnectionPriority>(priority);
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { connection }));
        }

        /// Called when a mobile client updates emergency connection list of measurement instruments
        /// Active connection guid
        /// Updated measurement instrument list
        public void MobileClientUpdatedInstrumentList(string guid, List<MeasurementInstrumentDto> instruments)
        {
            // No Processed check is made here: any existing connection takes the list, which
            // replaces the previous one.
            Connection connection = this.GetExistingEmergencyConnection(guid);

            connection.MeasurementInstruments = AutoMapper.Mapper.Map<List<MeasurementInstrumentDto>, List<MeasurementInstrument>>(instruments);
            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when the mobile client sends a text message
        /// Updates the call center connections
        /// Connection Guid
        /// Text Message contents
        public void MobileClientSentTextMessage(string guid, TextMessageDto textMessage)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // Originator and timestamp are set on the server after mapping, so whatever the DTO
            // held for them is overwritten.
            TextMessage message = AutoMapper.Mapper.Map<TextMessageDto, TextMessage>(textMessage);
            message.Originator = TextMessage.MessageOriginator.MobileClient;
            message.TimeStamp = DateTime.Now;

            // Any existing connection accepts the message, whatever its state.
            connection.TextMessages.Add(message);
            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when a text message from a call center client to a mobile client is sent
        /// Call Center Connection
        /// Emergency Connection
        /// Text Message
        public void CallCenterClientSendTextMessage(CallCenterConnection callCenterConnection, ConnectionDto connection, TextMessageDto textMessage)
        {
            // The connection is looked up by ConnectionGuid only; this method checks neither the
            // handler's attachment nor the connection state.
            Connection realConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);

            TextMessage message = AutoMapper.Mapper.Map<TextMessageDto, TextMessage>(textMessage);
            message.Originator = TextMessage.MessageOriginator.CallCenterClient;
            message.TimeStamp = DateTime.Now;

            realConnection.TextMessages.Add(message);

            // Mapped back so the device receives the originator and timestamp the server assigned.
            TextMessageDto stamped = AutoMapper.Mapper.Map<TextMessage, TextMessageDto>(message);
            
            // Attached handlers are updated first, and then the message goes to the device at its
            // current TransportId.
            this.PublishUpdateConnectonToAttachedCallCenterClients(realConnection);
            mobileClientController.IncomingTextMessage(realConnection.TransportId, stamped);
        }


        /// Called when a mobile client resolves the type of emergency
        /// Active connection guid
        /// Emergency type DTO
        public void MobileClientUpdatedEmergencyType(string guid, EmergencyTypeDto emergencyType)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);
            EmergencyType type = Mapper.Map<EmergencyTypeDto, EmergencyType>(emergencyType);

            
            // Any existing connection takes the type, whatever its state; the previous type is
            // replaced.
            connection.EmergencyType = type;

            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }

        /// Called when a mobile client updates its medical information.
        /// Active connection guid
        /// Updated medical information dto; it has no fields yet, so nothing is stored
        public void MobileClientUpdatedMedicalInfo(string guid, MedicalInformationDto medicalInfo)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }


        /// Called when a mobile client passes latency information for his connection
        /// Mobile client guid
        /// Latency information dto
        public void MobileClientUpdatedConnectionLatencyInfo(string guid, ConnectionLatencyInformationDto latencyInfo)
        {
            Connection connection = this.GetExistingEmergencyConnection(guid);

            // check active connection
            if (connection.ConnectionState == ConnectionState.Processed)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection already processed"));
            }

            // Latency samples are appended, so earlier samples are kept.
            connection.ConnectionLatencyInformation.Add(AutoMapper.Mapper.Map<ConnectionLatencyInformationDto, ConnectionLatencyInformation>(latencyInfo));
            this.PublishUpdateConnectonToAttachedCallCenterClients(connection);
        }




        /// Gets all active connections currently
        public List<ConnectionDto> getAllActiveConnections()
        {
            // Maps every entry, including those on Hold and those already Processed.
            return Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(this.activeConnections.Values);
        }



        /// Detaches call center client from all active connections.
        /// Used for automatic detach when connection is lost.
        /// CloseEmergencyConnection
        public void CallCenterClientHasDisconnected(CallCenterConnection user)
        {
            // Collects only the connections that listed this user, so the publish below covers
            // just those; if none did, an empty list is published.
            List<Connection> updatedConnections = new List<Connection>();
            foreach (Connection connection in this.activeConnections.Values)
            {
                if (connection.AttachedCallCenterConnections.Contains(user))
                {

                    // Count is read before the Remove below, so Count == 1 means this user is the
                    // last handler; e.g. handlers {A} with A leaving gives Hold and {}, while
                    // {A,B} leaves the state unchanged and {B}.
                    if (connection.AttachedCallCenterConnections.Count == 1 && connection.ConnectionState != ConnectionState.Processed)
                    {
                        // if there are no more handlers put the connection on hold
                        // should be changed to some automatic mechanism to
                        // prevent connection buildup
                        connection.ConnectionState = ConnectionState.Hold;
                    }
                    

                    connection.AttachedCallCenterConnections.Remove(user);
                    updatedConnections.Add(connection);
                }
                
            }


            // All of the user's data subscriptions are dropped in one call, rather than per
            // connection as in the other detach paths.
            this.dataTransferController.UnsubscribeCallCenterClientForAnyData(user);
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(updatedConnections));
        }

        /// Used when a call center client needs to be attached to an active emergency connection.
        /// Throws and FaultException/
        public void CallCenterClientOpenConnectionForProcessing(CallCenterConnection callCenterConnection, ConnectionDto connection)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);

            // Arrived, Hold and InProgress connections all accept a new handler, and a
            // disconnected mobile client does not block it; only Processed connections or an
            // already attached requester throw.
            if (emergencyConnection.ConnectionState != ConnectionState.Processed && !emergencyConnection.AttachedCallCenterConnections.Contains(callCenterConnection))
            {
                
                emergencyConnection.AttachedCallCenterConnections.Add(callCenterConnection);
                // Both Arrived and Hold move to InProgress; a second handler joining leaves the
                // state InProgress.
                if (emergencyConnection.ConnectionState != ConnectionState.InProgress)
                {
                    emergencyConnection.ConnectionState = ConnectionState.InProgress;
                }

                // The subscription is made after the handler is in the attached list, so the two
                // agree for later detach paths.
                this.dataTransferController.SubscribeCallCenterClientForData(callCenterConnection, emergencyConnection);
                // let's not send data through signal-r pipeline, since we have custom udp media streaming implementation
                this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection>{emergencyConnection}));
            }
            else
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection is processed or the requester is already an associated handler."));
            }
        }

        /// Called when a call center client transfers the open connections it handles to other call center clients.
        /// Throws FaultException if the requester handles no open connection.
        public void CallCenterClientTransferOpenConnections(CallCenterConnection callCenterConnection, List<CallCenterConnection> targetCallCenterConnections)
        {
            // ToList takes the full set before the loop removes the requester from each
            // connection, so the filter is not re-evaluated while the lists are being changed.
            List<Connection> transferredConnections = this.activeConnections.Values
                .Where(c => c.ConnectionState != ConnectionState.Processed && c.AttachedCallCenterConnections.Contains(callCenterConnection)).ToList();

            // Throws only when the requester handles no unprocessed connection; an empty target
            // list is accepted.
            if (transferredConnections.Count == 0)
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("The requester is not an associated handler of an open connection."));
            }

            foreach (Connection emergencyConnection in transferredConnections)
            {
                // The requester is removed and unsubscribed even if no target is added, and the
                // connection state is left as it was.
                emergencyConnection.AttachedCallCenterConnections.Remove(callCenterConnection);
                this.dataTransferController.UnsubscribeCallCenterClientForData(callCenterConnection, emergencyConnection);

                // Where is evaluated lazily, per target, after earlier adds, so duplicates are
                // added once and existing handlers are skipped; e.g. handlers {A,B}, A
                // transferring to [B,C,C] gives {B,C}, with only C subscribed, once.
                foreach (CallCenterConnection target in targetCallCenterConnections.Where(t => !emergencyConnection.AttachedCallCenterConnections.Contains(t)))
                {
                    emergencyConnection.AttachedCallCenterConnections.Add(target);
                    this.dataTransferController.SubscribeCallCenterClientForData(target, emergencyConnection);
                }
            }

            // All transferred connections are published together in one list.
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(transferredConnections));
        }

        /// Called when a call center client changes connection priority
        /// CallCenterConnection to identify requester
        /// Emergency connection
        public void CallCenterClientChangePriority(CallCenterConnection callCenterConnection, ConnectionDto connection)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            // Passing true requires a connection that is not Processed, a requester that is
            // attached, and a mobile client that is not flagged as disconnected.
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);


            // Only the priority is taken from the DTO; its other fields are ignored.
            emergencyConnection.ConnectionPriority = Mapper.Map<ConnectionPriorityDto, ConnectionPriority>(connection.ConnectionPriority);
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { emergencyConnection }));
        }

        /// Called when a call center client marks an open connection on-hold
        public void CallCenterClientPutOpenOnHold(CallCenterConnection callCenterConnection, ConnectionDto connection)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);

            // The handler is removed before the count is read, so Hold is set only when nobody is
            // left; e.g. {A,B} with A holding leaves {B} and the state unchanged, while {A}
            // becomes Hold.
            emergencyConnection.AttachedCallCenterConnections.Remove(callCenterConnection);
            if (emergencyConnection.AttachedCallCenterConnections.Count == 0)
            {
                emergencyConnection.ConnectionState = ConnectionState.Hold;
            }

            this.dataTransferController.UnsubscribeCallCenterClientForData(callCenterConnection, emergencyConnection);
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { emergencyConnection }));
        }

        /// Called when a call center client marks connection closed or became processed.
        public void CallCenterClientMarkOpenProcessedClose(CallCenterConnection callCenterConnection, ConnectionDto connection)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            // Passing false lets a handler close the connection even after the mobile client has
            // disconnected.
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, false);

            emergencyConnection.AttachedCallCenterConnections.Remove(callCenterConnection);
            // Processed is set even if other handlers stay attached; they remain in the list, but
            // CheckConnectionNotProcessedHasHandler rejects their later commands.
            emergencyConnection.ConnectionState = ConnectionState.Processed;


            this.dataTransferController.UnsubscribeCallCenterClientForData(callCenterConnection, emergencyConnection);
            this.callCenterController.PublishUpdatedActiveConnections(Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { emergencyConnection }));
        }

        /// Called when a call center client requests remote action from mobile client, like location, or mobile device status
        /// The CallCenterConnection to identify the requester
        /// Emergency connection to remotely execute commands on
        /// Remotely executable commands
        public void CallCenterClientRequestRemoteAction(CallCenterConnection callCenterConnection, ConnectionDto connection, RemoteActionDto action)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);

            // This is the latest address set by MobileClientConnected or MobileClientReconnected.
            string transportId = emergencyConnection.TransportId;



            // A RemoteActionDto value not listed below does nothing and raises no error.
            switch (action)
            {
                case RemoteActionDto.requestLocation: 
                    mobileClientController.RequestLocationUpdate(transportId);
                    break;
                case RemoteActionDto.requestDeviceStatusinformation: 
                    mobileClientController.RequestDeviceInfo(transportId);
                    break;
                case RemoteActionDto.requestShowLocationMap: 
                    mobileClientController.DisplayUserLocationMap(transportId);
                    break;
                case RemoteActionDto.requestInstrumentList:
                    mobileClientController.GetInstrumentList(transportId);
                    break;
            }



        }


        /// Called when a call center client requests media upstreaming option.
        /// Throws FaultException if hold, not processed.
        /// The CallCenterConnection to identify the requester
        /// Emergency connection to get the url from
        /// Media configuration option dto
        public void CallCenterClientRequestMediaUpstreaming(CallCenterConnection callCenterConnection, ConnectionDto connection, MediaConfigurationDto mediaConfiguration)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            // The same three checks as the other handler commands; nothing is stored on the
            // connection, the request is only forwarded.
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);


            // only call via some controller for some isolation
            // upstream / downstream required naming refactoring
            mobileClientController.RequestMediaUpstreaming(emergencyConnection.TransportId, mediaConfiguration);
        }

        /// Called when a call center client requests media downstreaming option.
        /// Throws FaultException if hold, not processed.
        /// The CallCenterConnection to identify the requester
        /// Emergency connection to get the url from
        /// Media url dto
        public void CallCenterClientRequestMediaDownstreaming(CallCenterConnection callCenterConnection, ConnectionDto connection, string mediaUrl)
        {
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            // The media url is passed through as given, without validation or storage.
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);


            // only call via some controller for some isolation
            // upstream / downstream naming required refactoring
            this.mobileClientController.RequestMediaDownstreaming(emergencyConnection.TransportId, mediaUrl);
        }


        /// Called when a call center client requests to start measurements from mobile client device
        /// The CallCenterConnection to identify the requester
        /// Emergency connection to start measurements on
        /// Measurement instrument to register for 
        public void CallCenterClientRequestStartMeasurement(CallCenterConnection callCenterConnection, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            // check for state
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);

            // The instrument DTO is forwarded unmapped; nothing is recorded on the connection.
            this.mobileClientController.RequestStartMeasurement(emergencyConnection.TransportId, measurementDevice);
        }



        /// Called when a call center client requests to stop measurements from mobile client device
        /// The CallCenterConnection to identify the requester
        public void CallCenterClientRequestStopMeasurement(CallCenterConnection callCenterConnection, ConnectionDto connection, MeasurementInstrumentDto measurementDevice)
        {
            // check for state
            Connection emergencyConnection = this.GetExistingEmergencyConnection(connection.ConnectionGuid);
            this.CheckConnectionNotProcessedHasHandler(emergencyConnection, callCenterConnection, true);


            // Mirrors the start request; nothing is recorded on the connection.
            this.mobileClientController.RequestStopMeasurement(emergencyConnection.TransportId, measurementDevice);
        }




        /// Private helper to get emergency connection
        /// connection guid
        /// Throws FaultException if activeconnections dictionary does not
        /// contain an emergency connection with requested guid.
        private Connection GetExistingEmergencyConnection(string guid)
        {
            Connection emergencyConnection;

            // A null guid makes ConcurrentDictionary.TryGetValue throw ArgumentNullException
            // before any fault is raised.
            if (activeConnections.TryGetValue(guid, out emergencyConnection))
            {
                return emergencyConnection;
            }
            else
            {
                // A missing connection raises ConnectionFault, while a wrong state raises
                // TargetStateFault, so callers can tell the two cases apart.
                throw new FaultException<ConnectionFault>(new ConnectionFault("Provided emergency connection does not exist."));
            }
        }

        /// Check if the connection is not resolved and if requester is and associated handler.
        /// Throws FaultException if false.
        private void CheckConnectionNotProcessedHasHandler(Connection connection, CallCenterConnection handler, bool checkHasDisconnected)
        {
            // The disconnected test counts only when checkHasDisconnected is true; e.g. an
            // attached handler on an InProgress connection whose client is disconnected is refused
            // with true but passes with false.
            if (connection.ConnectionState == ConnectionState.Processed || !connection.AttachedCallCenterConnections.Contains(handler) || (connection.clientDisconnected == true && checkHasDisconnected == true))
            {
                throw new FaultException<TargetStateFault>(new TargetStateFault("Provided connection is processed, disconnected or the requester is not an associated handler."));
            }
        }

        /// Updates the connection to all attached clientCenter clients.
        /// Used when an emergency connection data is updated, but does not need to be send (so it won't triger "beeps")
        private void PublishUpdateConnectonToAttachedCallCenterClients(Connection emergencyConnection)
        {
            // Mapped once, and the same list goes to every attached handler; with no handlers
            // attached nothing is sent.
            List<ConnectionDto> updateDto = Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { emergencyConnection });

            foreach (CallCenterConnection callCenterConnection in emergencyConnection.AttachedCallCenterConnections)
            {
                callCenterConnection.PushUpdatedConnections(updateDto);
            }
        }

    }
}
