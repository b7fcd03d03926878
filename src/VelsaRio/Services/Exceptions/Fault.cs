/*
 * Base fault carrying a cause and optional detail text, with KnownType entries so its three
 * subclasses can be serialized where a Fault is declared.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Services.Exceptions
{
    /// <summary>
    /// Represents a fault received during an WCF operation. Translated to this structure to provide
    /// better error information to the client.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TargetStateFault))]
    [KnownType(typeof(ConnectionFault))]
    [KnownType(typeof(ParameterFault))]
    public class Fault
    {
        /// <summary>
        /// Cause and Detail are the only data members sent to the client.
        /// </summary>
        [DataMember]
        public string Cause { get; set; }

        [DataMember]
        public String Detail { get; set; }

        public Fault(string cause, string detail)
        {
            this.Cause = cause;
            this.Detail = detail;
        }

        /// <summary>
        /// Detail stays null with this constructor.
        /// </summary>
        public Fault(string cause)
        {
            this.Cause = cause;
        }
    }
}
