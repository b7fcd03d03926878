using System.Runtime.Serialization;
using System.Web;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Original media information as transferred by the client. May not be entirely up-to-date,
    /// for example if the server compressed media data to save bandwidth.
    /// </summary>
    [DataContract]
    public class MediaInformationDto
    {
        /// <summary>
        /// True if the data is compressed with GZip.
        /// </summary>
        [DataMember]
        public bool CompressedGZip { get; set; }

        /// <summary>
        /// Original media type as transferred fromm the client
        /// </summary>
        [DataMember]
        public MediaTypeDto MediaType { get; set; }
    }
}
