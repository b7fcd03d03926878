/*
 * OWIN startup that registers SignalR on the application's pipeline, at its default route, so hub
 * clients can connect.
 */
using System.Web;
using Microsoft.AspNet.SignalR;
using Owin;

namespace VelsaRio
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // Any connection or hub wire up and configuration should go here
            app.MapSignalR();
        }
    }
}
