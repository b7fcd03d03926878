/*
 * Pairs one packet of audio or video bytes with the media information needed to unpack it, plus
 * sequence and length fields and a flag showing whether the two-argument constructor filled it.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Audio or video information contained in a single packet
    /// Includes serialization information to transmit necessary information
    /// for the client to unpack the data.
    /// </summary>
    public class AudioVideoContainerDto
    {
        /// <summary>
        /// Details of the audio or video contained in the transferred data.
        /// </summary>
        [DataMember]
        public MediaInformationDto MediaInfo { get; set; }

        /// <summary>
        /// Transferred raw binary data.
        /// </summary>
        public byte[] MediaData { get; set; }

        /// <summary>
        /// Packet sequence number.
        /// </summary>
        [DataMember]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Length of data as originally transferred by client. May differ from MediaData
        /// due to congestion drops.
        /// </summary>
        [DataMember]
        public int OriginatingDataLength { get; set; }

        /// <summary>
        /// True if all members contained (e.g. constructor has been called to set 
        /// all values in the container).
        /// </summary>
        [DataMember]
        public bool IsInitializedContainer { get; set; }

        /// <summary>
        /// Creates an object in a consistent state.
        /// </summary>
        public AudioVideoContainerDto()
        {
            // An empty instance reports itself as not initialized; callers must set MediaInfo and
            // MediaData themselves.
            IsInitializedContainer = false;
        }

        /// <summary>
        /// Create an object with consistent data.
        /// </summary>
        /// <param name="info">Packet information</param>
        /// <param name="data">Audio or video data</param>
        public AudioVideoContainerDto(MediaInformationDto info, byte[] data)
        {
            // Of the two constructors, only this one sets the flag, yet it leaves SequenceNumber
            // and OriginatingDataLength at 0; they must be set separately.
            IsInitializedContainer = true;

            this.MediaInfo = info;
            // The array is stored by reference, so later changes the caller makes to it show up in
            // the container.
            this.MediaData = data;
        }
    }
}
