/*
 * Fault subtype for requests whose target is not in the expected state; both constructors forward
 * their arguments to Fault unchanged.
 */
using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Services.Exceptions
{
    /// <summary>
    /// Describes a problem regarding the target state, e.g. connections don't exist although the caller
    /// expects them to.
    /// </summary>
    [DataContract]
    public class TargetStateFault : Fault
    {
        public TargetStateFault(string cause, string detail) : base(cause, detail) { }
        /// <summary>
        /// Leaves Detail null.
        /// </summary>
        public TargetStateFault(string cause) : base(cause) { }
    }
}
