/*
 * Holds the fields of an error response; statusCode is nullable, so an absent code stays null
 * instead of 0.
 */
namespace AlveRio.V2
{
    public class ProblemDetails
    {
        public string detail { get; set; }
        public string instance { get; set; }
        public int? statusCode { get; set; }
        public string title { get; set; }
        public string type { get; set; }
    }
}
