using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Creates a data transfer object from the user credentials.
    /// </summary>
    [DataContract]
    public class UserCredentialsDto
    {
        /// <summary>
        /// Username identifier. 
        /// </summary>
        [DataMember]
        public String UserName { get; set; }
        
        /// <summary>
        /// Password of the user.
        /// </summary>
        [DataMember]
        public String Password { get; set; }

        /// <summary>
        /// Create an empty password data transfer object.
        /// </summary>
        public UserCredentialsDto()
        {

        }
    }
}
