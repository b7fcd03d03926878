/*
 * Defines the two priority levels of a business connection: NotUrgent, which is the zero default,
 * and Urgent.
 */
namespace VelsaRio.Model.Business
{
    /// <summary>
    /// Enum added space for future expansions
    /// </summary>
    public enum ConnectionPriority
    {
        NotUrgent,
        Urgent
    }
}
