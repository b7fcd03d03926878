using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using Mono.Unix;
using Mono.Unix.Native;
using Owin;
using VelsaRio.Services;

namespace VelsaRio.SelfHost
{
    /// <summary>
    /// Start program: does the host's part that IIS, OWIN and WCF activation do for the hosted
    /// application, in one process, so the controller singletons are shared.
    /// </summary>
    public class Program
    {
        private readonly Global application = new Global();

        public List<ServiceHost> Hosts { get; private set; }

        /// <summary>
        /// Starts the application, maps the SignalR hubs and opens the WCF services with the
        /// endpoints of the configuration file.
        /// </summary>
        public static Program Start()
        {
            Program program = new Program();
            program.application.Application_Start(program, EventArgs.Empty);
            new Startup().Configuration(new AppBuilder());
            program.Hosts = new List<ServiceHost> { new ServiceHost(typeof(WcfMobileService)), new ServiceHost(typeof(WcfCallCenterService)) };
            program.Hosts.ForEach(host => host.Open());
            return program;
        }

        /// <summary>
        /// Ends the application and closes the WCF services.
        /// </summary>
        public void Stop()
        {
            this.application.Application_End(this, EventArgs.Empty);
            this.Hosts.ForEach(host => host.Close());
        }

        public static void Main()
        {
            Program program = Start();
            foreach (ServiceHost host in program.Hosts)
            {
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("{0}: {1} ({2})", endpoint.Contract.Name, endpoint.Address, endpoint.Binding.Name);
                }
            }

            Console.WriteLine("UDP media relay: port {0}, opened with the first client call", ConfigurationManager.AppSettings["udpLocalPort"] ?? "15103");
            Console.WriteLine("SignalR hub SignalRMobileHub mapped in-process. Ctrl+C or SIGTERM stops.");
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            program.Stop();
            Console.WriteLine("Stopped.");
        }
    }
}
