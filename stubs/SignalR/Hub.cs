// Stand-in for ASP.NET SignalR 2 (not served here): hubs and the clients they call.
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Base of the hubs; an instance serves one call.
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public HubConnectionContext Clients { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(true);
        }

        public virtual Task OnReconnected()
        {
            return Task.FromResult(true);
        }

        public virtual Task OnDisconnected()
        {
            return Task.FromResult(true);
        }
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            this.ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            this.HubName = hubName;
        }

        public string HubName { get; private set; }
    }

    public interface IHubConnectionContext
    {
        /// <summary>
        /// A method called on the result is delivered to the connected client of that id.
        /// </summary>
        dynamic Client(string connectionId);
    }

    public class HubConnectionContext : IHubConnectionContext
    {
        public HubConnectionContext(string callerConnectionId)
        {
            this.Caller = new ClientProxy(callerConnectionId);
        }

        /// <summary>
        /// The calling client: a member read gives its state value, null when unset.
        /// </summary>
        public dynamic Caller { get; private set; }

        public dynamic Client(string connectionId)
        {
            return new ClientProxy(connectionId);
        }
    }

    /// <summary>
    /// One client as the server sees it. A call to an unknown or stopped client is dropped.
    /// </summary>
    internal class ClientProxy : DynamicObject
    {
        private readonly string connectionId;

        public ClientProxy(string connectionId)
        {
            this.connectionId = connectionId;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            InProcessHubConnection connection = GlobalHost.ConnectionManager.Find(this.connectionId);
            if (connection != null)
            {
                connection.Deliver(binder.Name, args);
            }

            result = Task.FromResult(true);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            InProcessHubConnection connection = GlobalHost.ConnectionManager.Find(this.connectionId);
            result = null;
            if (connection != null)
            {
                connection.State.TryGetValue(binder.Name, out result);
            }

            return true;
        }
    }
}
