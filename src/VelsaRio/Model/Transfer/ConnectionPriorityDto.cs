/*
 * Wire form of ConnectionPriority; each EnumMember is serialized by its member name, so renaming a
 * member changes the contract.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Enum added space for future expansions
    /// </summary>
    [DataContract]
    public enum ConnectionPriorityDto
    {
        [EnumMember]
        NotUrgent,
        [EnumMember]
        Urgent
    }
}
