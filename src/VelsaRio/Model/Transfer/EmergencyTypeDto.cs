using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Container serialization enabling emergency type entity. Decouples the type from 
    /// the business logic model.
    /// </summary>
    [DataContract]
    public class EmergencyTypeDto
    {
        /// <summary>
        /// Type name of the emergency.
        /// </summary>
        [DataMember]
        public string TypeName { get; set; }
    }
}
