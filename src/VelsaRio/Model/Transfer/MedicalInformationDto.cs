/*
 * Declares an empty data contract that serializes with no members.
 */
using System.Runtime.Serialization;

namespace VelsaRio.Model.Transfer
{
    [DataContract]
    public class MedicalInformationDto
    {
    }
}
