// Stand-in for ASP.NET SignalR 2 (not served here): the OWIN start-up surface that Startup calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Owin
{
    /// <summary>
    /// The application an OWIN host hands to Startup.Configuration.
    /// </summary>
    public interface IAppBuilder
    {
    }

    /// <summary>
    /// The application a start program hands to Startup.Configuration.
    /// </summary>
    public class AppBuilder : IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        /// <summary>
        /// Maps every non-abstract Hub subclass of the loaded assemblies under its HubName, else its class name.
        /// </summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            Dictionary<string, Type> hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in LoadableTypes(assembly).Where(t => t != null && !t.IsAbstract && typeof(Hub).IsAssignableFrom(t)))
                {
                    HubNameAttribute name = type.GetCustomAttribute<HubNameAttribute>();
                    hubs[name != null ? name.HubName : type.Name] = type;
                }
            }

            GlobalHost.ConnectionManager.Hubs = hubs;
            return builder;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }
    }
}
