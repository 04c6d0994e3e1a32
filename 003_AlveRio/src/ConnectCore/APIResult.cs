/*
 * Holds the status code, response text and reason phrase of an HTTP call, all set through the
 * constructor.
 */
namespace ConnectCore
{
    public class APIResult
    {
        public string ResponseText { get; set; }
        public System.Net.HttpStatusCode ResponseCode { get; set; }
        public string ReasonPhrase { get; set; }

        public APIResult(System.Net.HttpStatusCode statusCode, string response, string reasonPhrase)
        {
            ResponseCode = statusCode;
            ResponseText = response;
            ReasonPhrase = reasonPhrase;
        }
    }
}
