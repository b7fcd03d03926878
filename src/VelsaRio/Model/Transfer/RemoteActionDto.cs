/*
 * Actions a call-center client can ask a mobile client to perform; the lower-case member names are
 * exactly what goes on the wire.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    [DataContract]
    public enum RemoteActionDto
    {
        [EnumMember]
        requestLocation,
        [EnumMember]
        requestDeviceStatusinformation,
        [EnumMember]
        requestShowLocationMap,
        [EnumMember]
        requestInstrumentList
    }
}
