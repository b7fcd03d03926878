/*
 * Declares a callback type that takes one text message and returns nothing.
 */
namespace VelsaRio.Udp
{
    public delegate void StatusMessage(string msg);
}
