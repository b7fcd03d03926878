/*
 * Sets SignalR timing values when the web application starts and disables the data transfer
 * controller when it ends; every other lifecycle handler is empty.
 */
using System;
using System.Web;
using Microsoft.AspNet.SignalR;
using VelsaRio.Controllers;
using System.Web.Routing;
using VelsaRio.Services;
using System.Web.Security;
using System.Security.Principal;

namespace VelsaRio
{
    public class Global : System.Web.HttpApplication
    {
        public void Application_Start(object sender, EventArgs e)
        {
            // SignalR waits up to 110 seconds for a transport to connect and treats a client as
            // gone after 30 seconds without contact.
            GlobalHost.Configuration.ConnectionTimeout = TimeSpan.FromSeconds(110);
            GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(30);
            // Set after DisconnectTimeout, because setting that resets KeepAlive; 5 seconds stays
            // within a third of 30.
            GlobalHost.Configuration.KeepAlive = TimeSpan.FromSeconds(5);
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        public void Application_End(object sender, EventArgs e)
        {
            DataTransferController.Instance.Disable();
        }
    }
}
