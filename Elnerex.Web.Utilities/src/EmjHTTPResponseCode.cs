namespace Elnerex.Web.Utilities
{
    /// <summary>
    /// Result codes of the web clients. The values are the HTTP status numbers, so an
    /// HttpStatusCode is carried over by a cast.
    /// </summary>
    public enum EmjHTTPResponseCode
    {
        OK = 200,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        PreconditionFailed = 412,
        ExpectationFailed = 417,
        InternalServerError = 500,
        ServiceUnavailable = 503
    }
}
