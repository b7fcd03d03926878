/*
 * Exposes SignalR hub methods through which mobile clients register, reconnect and disconnect,
 * forwarding each to the shared MobileClientController. Connect hands the current SignalR
 * connection id to the controller and returns the identifier it produces, which the client then
 * supplies to Reconnect and Disconnect. The OnReconnected and OnDisconnected overrides read the
 * same identifier from the Guid value on Clients.Caller instead. Every path ignores a null
 * identifier.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using VelsaRio.Controllers;
using Microsoft.AspNet.SignalR.Hubs;

namespace VelsaRio.Services
{
    /// <summary>
    /// Provides a SignalR service, primarily designed to work for the mobile clients
    /// exposes multiple basic API methods to enable mobile clients to connect via persistent connections.
    /// </summary>
    [HubName("SignalRMobileHub")]
    public class SignalRMobileHub : Hub
    {
        /// <summary>
        /// Managing mobile client controller.
        /// </summary>
        private readonly MobileClientController mobileClientController;

        /// <summary>
        /// Attach a mobile client controller when the service is launched
        /// to prepare it to expose services.
        /// </summary>
        public SignalRMobileHub()
        {
            // SignalR creates hub instances per call, so the controller comes from the shared
            // Instance rather than from state kept in the hub.
            this.mobileClientController = MobileClientController.Instance;
        }

        /// <summary>
        /// Make a client connection identifier known to the remote party.
        /// </summary>
        /// <returns>Client connection identifier</returns>
        public String Connect()
        {
            // The controller receives the current SignalR connection id and returns the identifier
            // the client keeps for Reconnect and Disconnect.
            return this.mobileClientController.ClientConnected(Context.ConnectionId);
        }

        /// <summary>
        /// Inform the server that a client has reconnected. Will lead to nothing if the client
        /// does not have a valid GUID attached.
        /// </summary>
        /// <param name="guid">Client connection identifier</param>
        public void Reconnect(string guid)
        {
            // A null identifier is ignored; any other value goes to the controller together with
            // the current connection id.
            if (guid != null)
                this.mobileClientController.ClientReconnected(guid, Context.ConnectionId);
        }

        /// <summary>
        /// Overridden method in SignalR to inform the server that a client reconnected.
        /// 
        /// Known side-effect: This is not called by every client state change, therefore the client
        /// should send a reconnected statement after reestablishing the connection.
        /// </summary>
        public override Task OnReconnected()
        {
            // This override receives no arguments, so the identifier is read from the caller's
            // Guid value instead of a parameter.
            String guid = Clients.Caller.Guid;
            if (guid != null)
                this.mobileClientController.ClientReconnected(guid, Context.ConnectionId);

            // The base result is returned after the controller is notified, so SignalR's own
            // reconnect handling still runs.
            return base.OnReconnected();
        }

        /// <summary>
        /// Inform the server that a client has disconnected. Will lead to nothing if the client
        /// does not have a valid GUID attached.
        /// </summary>
        /// <param name="guid">Client connection identfier</param>
        public void Disconnect(string guid)
        {
            if (guid != null)
                this.mobileClientController.ClientDisconnected(guid);
        }

        /// <summary>
        /// Overridden method in SignalR to inform the server that a client disconnected.
        /// 
        /// Known side-effect: This is not called by every client state change, therefore the client
        /// should send a disconnected statement beforehand.
        /// </summary>
        public override Task OnDisconnected()
        {
            // Same lookup as OnReconnected; the disconnect is reported only when an identifier is
            // present.
            String guid = Clients.Caller.Guid;
            if (guid != null)
                this.mobileClientController.ClientDisconnected(guid);

            return base.OnDisconnected();
        }
    }
}
