/*
 * Wire form of LocationType with the same member names; each is an EnumMember serialized by its
 * name, so a location type added to one enum has to be added to the other.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Enum added space for future expansions - e.g. when user position calculation algorithms (with minimization) are implemented
    /// </summary>
    [DataContract]
    public enum LocationTypeDto
    {
        [EnumMember]
        Initial,
        [EnumMember]
        Response,
        [EnumMember]
        Movement,
        [EnumMember]
        UserSpecified
    }
}
