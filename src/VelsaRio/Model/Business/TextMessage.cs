/*
 * Holds one chat message in the business layer: its time, text and which side sent it, without any
 * serialization attributes.
 */
using System;

namespace VelsaRio.Model.Business
{
    /// <summary>
    /// Container for text messages, made for easy conversion between business layer model (slim) 
    /// and transfer layer model (fat with serialization information). 
    /// Performance-critical transfers are thus kept fast.
    /// </summary>
    public class TextMessage
    {
        /// <summary>
        /// Message originator.
        /// </summary>
        public enum MessageOriginator
        {
            /// <summary>
            /// Member order matches MessageOriginatorDto in TextMessageDto, so the values
            /// correspond one to one.
            /// </summary>
            MobileClient,
            /// <summary>
            /// The second and last originator; no other sender can be represented.
            /// </summary>
            CallCenterClient
        }

        /// <summary>
        /// Timestamp of the text message.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Message content.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Message sender for auditing purposes.
        /// </summary>
        public MessageOriginator Originator { get; set; }
    }
}
