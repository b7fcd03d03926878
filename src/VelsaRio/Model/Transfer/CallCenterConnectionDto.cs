using System.Linq;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Container for serializing IDs and other member of an attached call center connection.
    /// Used to enable serialization of call center connection entities.
    /// </summary>
    [DataContract]
    public class CallCenterConnectionDto
    {
        /// <summary>
        /// Unique connection identifying. Unique across all call center clients, which all
        /// connect to the same server from the attached mobile client's perspective.
        /// </summary>
        [DataMember]
        public string ConnectionGuid { get; set; }

        /// <summary>
        /// User name used by the call center client to establish the connection. 
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
    }
}
