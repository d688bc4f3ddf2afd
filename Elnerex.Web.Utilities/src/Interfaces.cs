/*
 * Declares the COM-visible interfaces of four web clients, each with a Dispose that COM callers
 * invoke explicitly. Results come back as value structs or EmjHTTPResponseCode values, so callers
 * across COM read HTTP status numbers. IHTTPRequest gathers the request through its Set methods,
 * and MakeRequest returns only a status code.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.Web.Utilities
{
    /// <summary>
    /// COM interface of HTTPRequest.
    /// </summary>
    [Guid("003CA01E-31ED-4C33-8A1B-4A601A20B0DE"),
     ComVisible(true)]
    public interface IHTTPRequest
    {
        void SetMethod(String method);
        void SetURL(string URL);
        void SetContentType(String contentType);
        void SetPostData(String data);
        /// <summary>
        /// Returns an EmjHTTPResponseCode, whose values equal the HTTP status numbers; for example,
        /// 401 is Unauthorized.
        /// </summary>
        EmjHTTPResponseCode MakeRequest(bool proxySpecified, string proxyUserName, string proxyPassword);
        void Dispose();
    }

    /// <summary>
    /// COM interface of ConfigurationClient.
    /// </summary>
    [Guid("5816D8D6-255F-4EAA-A4DA-30574CCA134D"),
     ComVisible(true)]
    public interface IConfigurationClient
    {
        /// <summary>
        /// SmjBaseUrls.Succeeded is false when the built-in addresses came back instead of the
        /// service's.
        /// </summary>
        SmjBaseUrls GetBaseUrls(string serverAddress);
        void Dispose();
    }

    /// <summary>
    /// COM interface of PublishingClient.
    /// </summary>
    [Guid("DDBF5B7E-E83B-464B-AD46-A7B333A31C65"),
     ComVisible(true)]
    public interface IPublishingClient
    {
        void LogOutFromSession(string Url);
        GetMjSessionidResponse GetMJSessionID(string Url, string userID, string password);
        /// <summary>
        /// Identifies the account, workspace and document each by a GUID string and a numeric id.
        /// </summary>
        PublishResponse PublishDenaliDocument(string accountGUID, long accountUserID, string workspaceGUID, long workspaceSpaceID, string documentGUID, long documentSpaceID, string Url, string userID, string password, bool allowCopy, string proxyUserName, string proxyPassword, bool proxySpecified);
        PublishResponse PublishDocument(string fileName, string xml, string Url, string userID, string password, bool allowCopy, string proxyUserName, string proxyPassword, bool proxySpecified);
        void Dispose();
    }

    /// <summary>
    /// COM interface of WebConferenceClient.
    /// </summary>
    [Guid("41F31387-559F-4B7F-8238-DF9BDBBFA010"),
     ComVisible(true)]
    public interface IWebConferenceClient
    {
        InitWebConferenceResponse InitWebConference(string serverurl, string postData, string locale, string proxyUserName, string proxyPassword, bool proxy);
        void Dispose();
    }
}
