namespace Elnerex.Web.Utilities
{
    // These members are public to allow access from Managed and UMC interfaces
    public struct SmjBaseUrls
    {
        /// <summary>
        /// True when the addresses came from the service's configuration document, false when
        /// they are the built-in ones.
        /// </summary>
        public bool Succeeded;
        public string TransformationServicesUrl;
        public string TransformationServicesKey;
        public string PublishedMapsUrl;
        public string ManageAccountsUrl;
        public string PublishingUrl;
        public string WebConferenceUrl;
        public string ShareThisUrl;
        public string EmailNotificationHandlerUrl;
        public string HyperlinkLauncherUrl;
        public string SignOutUrl;
        public string ShareRegistrationUrl;
        public string ForgotPasswordUrl;
        public string InviteUsersUrl;
        public string GlobalCatalogUrl;
    }

    // These members are public to allow access from Managed and UMC interfaces
    public struct GetMjSessionidResponse
    {
        public string MJSessionID;
        public EmjHTTPResponseCode StatusCode;
    }

    // These members are public to allow access from Managed and UMC interfaces
    public struct PublishResponse
    {
        public string PublishedID;
        public string MJSessionID;
        public EmjHTTPResponseCode StatusCode;
    }

    // These members are public to allow access from Managed and UMC interfaces
    public struct ConferenceError
    {
        public string _errorMessage;
        public string _redirect;
    }

    // These members are public to allow access from Managed and UMC interfaces
    public struct InitWebConferenceResponse
    {
        public EmjHTTPResponseCode _returnCode;
        public ConferenceSettings _conferenceSettings;
        public ConferenceError _error;
    }
}
