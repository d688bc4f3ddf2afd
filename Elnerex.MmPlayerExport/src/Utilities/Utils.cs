namespace Elnerex.MmPlayerExport.Utilities {
    /// <summary>
    /// Helpers for calling the transformation service.
    /// </summary>
    public static class Utils {
        /// <summary>
        /// The service URL with the conversion's source and target formats in its query string,
        /// e.g. "...?source=Xmmap&amp;target=Pdf".
        /// </summary>
        public static string BuildUri(string serviceUrl, Format source, Format target) {
            string separator = serviceUrl.IndexOf('?') < 0 ? "?" : "&";
            return serviceUrl + separator + "source=" + source + "&target=" + target;
        }
    }
}
