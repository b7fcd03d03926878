/*
 * Describes which media streams a call center client receives and at what quality, and clamps the
 * requested values into their allowed bounds. PerformConstraintCheck must be called by hand after
 * deserialization. It raises a negative frame rate to PictureFpsMin and moves each compression
 * quality into its own min/max range through the generic IntoRange helper. The bounds are public
 * fields rather than properties. On a new instance the maximums start at 10 for audio and 100 for
 * pictures, and the minimums start at 0.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    /// <summary>
    /// Media configuration for a particular call center client. Defines what information is to 
    /// be received and in which format; endorsed by the call center knowing the capabilities of
    /// the client it distributes the server information to. Client requests may be adapted by the
    /// server if its capabilities do not allow such a resolution or frame rate.
    /// 
    /// Manual constraint checking must be performed after deserialization since the libraries available do not offer this feature yet.
    /// (DataContract does not support attributes like DataAnnotations).
    /// </summary>
    [DataContract]
    public class MediaConfigurationDto
    {
        /// <summary>
        /// Minimum picture frame rate in frames per second; a rate of 0 disables
        /// transmission of pictures.
        /// </summary>
        public const float PictureFpsMin = 0f;

        /// <summary>
        /// Enables the picture stream completely.
        /// </summary>
        [DataMember]
        public bool EnablePicture { get; set; }

        /// <summary>
        /// Enables the audio stream completely.
        /// </summary>
        [DataMember]
        public bool EnableAudio { get; set; }

        /// <summary>
        /// Minimum audio quality the server will ever request from the call center client.
        /// </summary>
        [DataMember]
        public int AudioCompressionQualityMin;

        /// <summary>
        /// Maximum audio quality the server will ever request from the call center client.
        /// </summary>
        [DataMember]
        public int AudioCompressionQualityMax = 10;

        /// <summary>
        /// Current audio quality requested by the server. Respect constraints (min/max)
        /// </summary>
        [DataMember]
        public int AudioCompressionQuality { get; set; }
    
        /// <summary>
        /// Frame rate of the picture stream in frames per second.
        /// Respect constraints (min/max/per-instance)
        /// </summary>
        [DataMember]
        public float PictureFps { get; set; }
        
        /// <summary>
        /// Minimum picture quality the client is to send if the connection quality is really bad.
        /// Further constraints may be applied.
        /// </summary>
        [DataMember]
        public int PictureCompressionQualityMin;

        /// <summary>
        /// Maximum picture quality the server will ever request from the client.
        /// </summary>
        [DataMember]
        public int PictureCompressionQualityMax = 100;
        
        /// <summary>
        /// Current picture compression quality which, if higher, uses more bandwidth.
        /// Respect constraints still.
        /// </summary>
        [DataMember]
        public int PictureCompressionQuality { get; set; }

        /// <summary>
        /// Maximum supported picture resolution.
        /// </summary>
        [DataMember]
        public int PictureResolution { get; set; }


        /// <summary>
        /// Perform constraint checks on collected values to ensure a consistent dataset only.
        /// Should be automatically executed after deserialization.
        /// </summary>
        public void PerformConstraintCheck()
        {
            // Only a lower bound applies to the frame rate and there is no maximum. Example: -5
            // becomes 0, while 30 stays 30.
            if (this.PictureFps < PictureFpsMin)
                this.PictureFps = PictureFpsMin;

            // Example with the starting bounds 0 and 10: a requested quality of 15 becomes 10, -3
            // becomes 0, and 7 stays 7.
            this.AudioCompressionQuality = IntoRange(this.AudioCompressionQualityMin, this.AudioCompressionQualityMax,
                this.AudioCompressionQuality);
            // Same clamping with the picture bounds, 0 to 100 on a new instance, so 150 becomes
            // 100. The min and max fields are data members too, so a deserialized range comes from
            // the sender.
            this.PictureCompressionQuality = IntoRange(this.PictureCompressionQualityMin, this.PictureCompressionQualityMax,
                this.PictureCompressionQuality);
        }

        /// <summary>
        /// Bring a number into a specific range. Constraints are respected.
        /// </summary>
        /// <typeparam name="T">The type of the value being checked</typeparam>
        /// <param name="rangeLow">Low threshold (inclusive)</param>
        /// <param name="rangeHigh">High threshold (inclusive)</param>
        /// <param name="value">Actual value to check</param>
        /// <returns>Into-range value</returns>
        private static T IntoRange<T>(T rangeLow, T rangeHigh, T value) where T:IComparable<T>
        {
            // The bounds are not checked against each other: with rangeLow 10 and rangeHigh 5, a
            // value of 7 returns 10 and a value of 12 returns 5.
            if (value.CompareTo(rangeLow) < 0)
                return rangeLow;

            // Both comparisons are strict, so values equal to either bound are returned unchanged,
            // which matches the inclusive range.
            if (value.CompareTo(rangeHigh) > 0)
                return rangeHigh;

            return value;
        }
    }
}
