/*
 * Lists the audio, image, video and container formats a data contract can name; each member is
 * serialized by its name.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    [DataContract]
    public enum MediaTypeDto
    {
        [EnumMember]
        Wave,
        [EnumMember]
        Jpeg,
        [EnumMember]
        AAC,
        [EnumMember]
        H264,
        [EnumMember]
        MP4,
        [EnumMember]
        Opus, 
        [EnumMember]
        Speex 
    }
}
