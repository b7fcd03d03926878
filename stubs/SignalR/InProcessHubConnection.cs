// Stand-in for ASP.NET SignalR 2 (not served here): an in-process client connection, in place
// of SignalR's network transport and client library.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// A client connected to the mapped hubs of this process.
    /// </summary>
    public class InProcessHubConnection
    {
        private readonly List<ClientCall> received = new List<ClientCall>();

        public string ConnectionId { get; private set; }

        /// <summary>
        /// The client's state, which a hub reads through Clients.Caller.
        /// </summary>
        public IDictionary<string, object> State { get; private set; }

        public InProcessHubConnection()
        {
            this.State = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// The server's calls to this client, in order.
        /// </summary>
        public IList<ClientCall> Received
        {
            get
            {
                lock (this.received)
                {
                    return this.received.ToList();
                }
            }
        }

        /// <summary>
        /// Connects under a new connection id and raises OnConnected on the mapped hubs.
        /// </summary>
        public void Start()
        {
            this.ConnectionId = Guid.NewGuid().ToString();
            GlobalHost.ConnectionManager.Add(this);
            this.RaiseOnHubs(hub => hub.OnConnected().Wait());
        }

        /// <summary>
        /// Raises OnReconnected on the mapped hubs, under the same connection id.
        /// </summary>
        public void Reconnect()
        {
            this.RaiseOnHubs(hub => hub.OnReconnected().Wait());
        }

        /// <summary>
        /// Raises OnDisconnected on the mapped hubs; later calls to this client are dropped.
        /// </summary>
        public void Stop()
        {
            this.RaiseOnHubs(hub => hub.OnDisconnected().Wait());
            GlobalHost.ConnectionManager.Remove(this);
        }

        /// <summary>
        /// Calls a hub method on a new hub instance and returns its result.
        /// </summary>
        public object Invoke(string hubName, string method, params object[] args)
        {
            Type hubType;
            if (GlobalHost.ConnectionManager.Hubs == null || !GlobalHost.ConnectionManager.Hubs.TryGetValue(hubName, out hubType))
            {
                throw new InvalidOperationException("Hub '" + hubName + "' is not mapped.");
            }

            MethodInfo hubMethod = hubType.GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (hubMethod == null)
            {
                throw new MissingMethodException(hubType.Name, method);
            }

            try
            {
                return hubMethod.Invoke(this.CreateHub(hubType), args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal void Deliver(string method, object[] args)
        {
            lock (this.received)
            {
                this.received.Add(new ClientCall(method, args));
            }
        }

        private void RaiseOnHubs(Action<Hub> handler)
        {
            if (GlobalHost.ConnectionManager.Hubs != null)
            {
                foreach (Type hubType in GlobalHost.ConnectionManager.Hubs.Values.Distinct())
                {
                    handler(this.CreateHub(hubType));
                }
            }
        }

        private Hub CreateHub(Type hubType)
        {
            Hub hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(this.ConnectionId);
            hub.Clients = new Hubs.HubConnectionContext(this.ConnectionId);
            return hub;
        }
    }

    /// <summary>
    /// A call of the server to a client: the method's name and its arguments.
    /// </summary>
    public class ClientCall
    {
        public ClientCall(string method, object[] arguments)
        {
            this.Method = method;
            this.Arguments = arguments;
        }

        public string Method { get; private set; }

        public object[] Arguments { get; private set; }
    }
}
