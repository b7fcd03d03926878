/*
 * Fault subtype for connection problems; both constructors pass their arguments straight to Fault.
 */
using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Services.Exceptions
{
    /// <summary>
    /// Describes a connection related issue
    /// </summary>
    [DataContract]
    public class ConnectionFault : Fault
    {
        public ConnectionFault(string cause, string detail) : base(cause, detail) { }
        /// <summary>
        /// Leaves Detail null.
        /// </summary>
        public ConnectionFault(string cause) : base(cause) { }
    }
}
