// Stand-in for ASP.NET SignalR 2 (not served here): the host's configuration and its connections.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly DefaultConfigurationManager configuration = new DefaultConfigurationManager();
        private static readonly ConnectionManager connectionManager = new ConnectionManager();

        public static DefaultConfigurationManager Configuration { get { return configuration; } }

        public static ConnectionManager ConnectionManager { get { return connectionManager; } }
    }

    /// <summary>
    /// Timeouts of the host. This in-process stand-in keeps them; it has no transport that expires.
    /// </summary>
    public class DefaultConfigurationManager
    {
        public TimeSpan ConnectionTimeout { get; set; }

        public TimeSpan DisconnectTimeout { get; set; }

        public TimeSpan KeepAlive { get; set; }
    }

    public class ConnectionManager
    {
        private readonly ConcurrentDictionary<string, InProcessHubConnection> connections = new ConcurrentDictionary<string, InProcessHubConnection>();

        /// <summary>
        /// Hub types by hub name, set by MapSignalR; null until then.
        /// </summary>
        internal IDictionary<string, Type> Hubs { get; set; }

        public HubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(new HubConnectionContext(null));
        }

        internal void Add(InProcessHubConnection connection)
        {
            this.connections[connection.ConnectionId] = connection;
        }

        internal void Remove(InProcessHubConnection connection)
        {
            InProcessHubConnection removed;
            this.connections.TryRemove(connection.ConnectionId, out removed);
        }

        /// <summary>
        /// The connected client of that id, null when it is unknown or stopped.
        /// </summary>
        internal InProcessHubConnection Find(string connectionId)
        {
            InProcessHubConnection connection;
            return connectionId != null && this.connections.TryGetValue(connectionId, out connection) ? connection : null;
        }
    }

    /// <summary>
    /// Reaches the clients of a hub from outside a hub call.
    /// </summary>
    public class HubContext
    {
        public HubContext(IHubConnectionContext clients)
        {
            this.Clients = clients;
        }

        public IHubConnectionContext Clients { get; private set; }
    }
}
