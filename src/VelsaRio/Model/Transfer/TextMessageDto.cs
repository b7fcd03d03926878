/*
 * Serializable counterpart of the business TextMessage, carrying the same time, content and
 * originator over the wire.
 */
using System;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Container for text messages, translates the business-layer entity into a transfer-layer entity.
    /// </summary>
    [DataContract]
    public class TextMessageDto
    {
        /// <summary>
        /// Message originator.
        /// </summary>
        [DataContract]
        public enum MessageOriginatorDto
        {
            /// <summary>
            /// EnumMember on each value lets the data contract serializer send it by name; the
            /// order matches the business MessageOriginator enum.
            /// </summary>
            [EnumMember]
            MobileClient,
            [EnumMember]
            CallCenterClient
        }

        /// <summary>
        /// Timestamp of the text message.
        /// </summary>
        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Message content.
        /// </summary>
        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// Message sender for auditing purposes.
        /// </summary>
        [DataMember]
        public MessageOriginatorDto Originator { get; set; }
    }
}
