/*
 * Fault subtype for invalid call parameters, adding no members of its own beyond Cause and Detail.
 */
using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Services.Exceptions
{
    /// <summary>
    /// Describes a parameter issue with an incoming call to the API.
    /// </summary>
    [DataContract]
    public class ParameterFault : Fault
    {
        public ParameterFault(string cause, string detail) : base(cause, detail) { }
        /// <summary>
        /// Leaves Detail null.
        /// </summary>
        public ParameterFault(string cause) : base(cause) { }
    }
}
