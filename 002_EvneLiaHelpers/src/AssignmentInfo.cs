/*
 * Carries a message text and a message type string as a plain data object.
 */
namespace EvneLia.Helpers
{
    public class AssignmentInfo
    {
        public string Message { get; set; }
        public string MessageType { get; set; }
    }
}
