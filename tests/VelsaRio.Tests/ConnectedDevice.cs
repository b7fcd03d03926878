using System.Linq;
using Microsoft.AspNet.SignalR;
using Owin;
using VelsaRio.Model.Transfer;

namespace VelsaRio.Tests
{
    /// <summary>
    /// A mobile client connected through the hub, as the program joins it.
    /// </summary>
    public class ConnectedDevice
    {
        public InProcessHubConnection Hub { get; private set; }

        public string Guid { get; private set; }

        public ConnectionDto Dto
        {
            get { return new ConnectionDto { ConnectionGuid = this.Guid }; }
        }

        public static ConnectedDevice Connect()
        {
            new Startup().Configuration(new AppBuilder());
            ConnectedDevice device = new ConnectedDevice { Hub = new InProcessHubConnection() };
            device.Hub.Start();
            device.Guid = (string)device.Hub.Invoke("SignalRMobileHub", "Connect");
            device.Hub.State["Guid"] = device.Guid;
            return device;
        }

        /// <summary>
        /// The arguments of the server's last call of that method to this client, null when none came.
        /// </summary>
        public object[] LastCall(string method)
        {
            return this.Hub.Received.Where(c => c.Method == method).Select(c => c.Arguments).LastOrDefault();
        }
    }
}
