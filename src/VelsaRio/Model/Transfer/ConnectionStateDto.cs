/*
 * Wire form of ConnectionState, with the same five member names in the same order; members are
 * serialized by name, so renaming one changes the contract.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Enum added space for future expansions
    /// </summary>
    [DataContract]
    public enum ConnectionStateDto
    {
        [EnumMember]
        Arrived,
        [EnumMember]
        InProgress,
        [EnumMember]
        InTransfer,
        [EnumMember]
        Processed,
        [EnumMember]
        Hold        
    }
}
