using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Personal information as entered by the mobile device user, DTO class to facilitate serialization.
    /// </summary>
    [DataContract]
    public class PersonalInformationDto
    {
        /// <summary>
        /// Name of the person requesting an emergency call
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Street address of the person requesting an emergency call
        /// </summary>
        [DataMember]
        public string StreetAddress { get; set; }

        /// <summary>
        /// Postal code of the person requesting an emergency call
        /// </summary>
        [DataMember]
        public int PostalCode { get; set; }

        /// <summary>
        /// Place of the person requesting an emergency call
        /// </summary>
        [DataMember]
        public string Locality { get; set; }

        /// <summary>
        /// One or more phone numbers associated with the requesting person
        /// </summary>
        [DataMember]
        public List<string> PhoneNumbers { get; set; }
    }
}
