using AutoMapper;
using VelsaRio.Controllers;
using VelsaRio.Model.Business;
using VelsaRio.Model.Transfer;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web;

/// <summary>
/// Defines the model of a connection.
/// This model is what represents a connected mobile client and its status.
/// There is also the possibility of initialize a connection as a caller connection,
/// which does not need much information filled.
/// </summary>
public class Connection
{
    //When we construct a model as a test client we do not need to set these
    #region test client does not need
    private MobileClientController mobileController { get; set; }
    private ICollection<LocationInformation> locationInformation { get; set; }
    private ICollection<MobileDeviceInformation> mobileDeviceInformation { get; set; }
    private ICollection<CallCenterConnection> attachedCallCenterConnections { get; set; }
    private ICollection<MeasurementInstrument> measurementInstruments { get; set; }
    private ICollection<TextMessage> textMessages { get; set; }
    private ICollection<ConnectionLatencyInformation> connectionLatencyInformation { get; set; }

    #endregion
    #region Properties

    private ConnectionState connectionState;
    private bool attachedToRemoteClient;

    /// <summary>
    /// Auto-increment id in database. DO NOT CHANGE IT!
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
    public int Id { get; set; }

    /// <summary>
    /// Guid of connection. This value will be the ID of this model.
    /// </summary>
    public string ConnectionGuid { get; set; }

    /// <summary>
    /// Transport ID of the communication transport that is used for communication 
    /// with a mobile client.
    /// </summary>
    public string TransportId { get; set; }

    /// <summary>
    /// True if the client requested that he does not support sound transmission.  
    /// </summary>
    public bool RequestedNoSound { get; set; }

    /// <summary>
    /// Card with personal information about the client.
    /// </summary>
    public PersonalInformation PersonalInformation { get; set; }

    /// <summary>
    /// Priority of current connection.
    /// </summary>
    public ConnectionPriority ConnectionPriority { get; set; }

    /// <summary>
    /// Emergency type of the call.
    /// </summary>
    public EmergencyType EmergencyType { get; set; }

    /// <summary>
    /// A flag that is true when this connection is represents a connection with a remote agent.
    /// Use this flag to avoid doing unnecessary communication.
    /// </summary>
    public bool AttachedToRemoteClient
    {
        get
        {
            return attachedToRemoteClient;
        }
    }

    /// <summary>
    /// Time of the connection request from the client.
    /// During the first 10mins of the calling this value will be used instead of 
    /// the value of priority field.
    /// 
    /// Example: A person wth low priority has been inserted in the queue too late,
    /// and starts waiting for an agent after 10 mins. The connection priority queu will
    /// place this person upfront, as his/her call should be handled first.
    /// </summary>
    public DateTime ArrivalTime { get; set; }

    /// <summary>
    /// When true, state changes are stored but no longer pushed to the client.
    /// </summary>
    public bool clientDisconnected { get; set; }

    /// <summary>
    /// Connection state of the client.
    /// </summary>
    public ConnectionState ConnectionState
    {
        get
        {
            return connectionState;
        }
        set
        {
            connectionState = value;
            // The push happens only for a live remote client: a transport exists, the client has
            // not disconnected, and a controller was supplied. Connections loaded by Entity
            // Framework have attachedToRemoteClient false, so setting state on them never contacts
            // a client.
            if (TransportId != null && !clientDisconnected && attachedToRemoteClient && mobileController != null)
            {
                // The state is mapped to its transfer type with AutoMapper, so a mapping for
                // ConnectionState to ConnectionStateDto must be configured before the first
                // assignment.
                mobileController.UpdateConnectionStatus(TransportId, Mapper.Map<ConnectionState, ConnectionStateDto>(ConnectionState));
            }
        }
    }

    #endregion


    /// <summary>
    /// Parameterless ctor to use with Entity Framework, because it does not support passing arguments in ctor.
    /// </summary>
    public Connection()
    {
        // Entity Framework uses this constructor, so materialised rows are never treated as
        // attached to a remote client.
        attachedToRemoteClient = false;
    }

    /// <summary>
    /// Ctor that initializes a model with a remote client.
    /// </summary>
    /// <param name="controller">Controller that can be used inside the model.</param>
    /// <param name="guid">Guid the model should have.</param>
    /// <param name="transportId">Transport ID of the SignalR transport to the remote client this conneciton represents.</param>
    public Connection(MobileClientController controller, string guid, string transportId)
    {
        mobileController = controller;
        ConnectionGuid = guid;
        TransportId = transportId;
        // Only this constructor sets attachedToRemoteClient; it cannot change afterwards because
        // the property has no setter.
        attachedToRemoteClient = true;
    }

    public virtual ICollection<MobileDeviceInformation> MobileDeviceInformation
    {
        // Each collection is created on first read, so callers never see null and can add items at
        // once; only MeasurementInstruments can be replaced as a whole.
        get { return mobileDeviceInformation ?? (mobileDeviceInformation = new List<MobileDeviceInformation>()); }
    }

    public virtual ICollection<LocationInformation> LocationInformation
    {
        get
        {
            return locationInformation ?? (locationInformation = new List<LocationInformation>());
        }
    }

    public virtual ICollection<CallCenterConnection> AttachedCallCenterConnections
    {
        get { return attachedCallCenterConnections ?? (attachedCallCenterConnections = new List<CallCenterConnection>()); }
    }

    public virtual ICollection<MeasurementInstrument> MeasurementInstruments
    {
        get { return measurementInstruments ?? (measurementInstruments = new List<MeasurementInstrument>()); }
        set { measurementInstruments = value; }
    }

    public virtual ICollection<TextMessage> TextMessages
    {
        get { return textMessages ?? (textMessages = new List<TextMessage>()); }
    }

    public virtual ICollection<ConnectionLatencyInformation> ConnectionLatencyInformation
    {
        get { return connectionLatencyInformation ?? (connectionLatencyInformation = new List<ConnectionLatencyInformation>()); }
    }
}
