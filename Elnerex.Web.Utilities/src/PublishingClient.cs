/*
 * Publishes documents to a server over HTTP with Basic authentication and reports a status, a
 * published ID and a session ID taken from an MJSessionID header. PublishDenaliDocument sends an
 * XML description built by PostWorkSpaceDocument, while PublishDocument sends caller-supplied XML
 * through PostDocument. Both then read the reply with GetPublishedID and
 * GetMJSessionIDHeaderValue. GetMJSessionID only logs in for a session ID, and LogOutFromSession
 * sends a bare GET. Requests, responses and streams sit in instance fields, so each public
 * method's finally can close whatever was opened.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Elnerex.Web.Utilities
{
    [Guid("EF8C5DE1-1585-44ad-8581-AE9669F1DEEA"),
     ProgId("Elnerex.Web.PublishingClient"),
     ComVisible(true),
     ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class PublishingClient : IDisposable, IPublishingClient
    {

        #region Members

        /// <summary>
        /// Shared by all public methods. Each method stores what it opens here, and its finally
        /// closes and nulls every one, so no handle carries over into the next call.
        /// </summary>
        private HttpWebRequest _webrequest;
        private HttpWebResponse _response;
        private WebResponse _webResponse;
        private Stream _requestStream;
        private Stream _responseStream;

        /// <summary>
        /// Set only by the two publish methods but read by GetWebRequest for every request.
        /// GetMJSessionID and LogOutFromSession therefore use the proxy settings of the last
        /// publish on this instance, or none on a new instance.
        /// </summary>
        private string _proxyUserName;
        private string _proxyPassword;
        private bool _proxySpecified;     
        /// <summary>
        /// Inputs for the generated workspace body, copied in by PublishDenaliDocument before
        /// PostWorkSpaceDocument reads them.
        /// </summary>
        private long _accountUserID;
        private long _documentSpaceID;        
        private long _workspaceSpaceID;
        private bool _allowCopy;
        private string _documentXML;
        private NetworkCredential _netCredential;

        private string _accountID = string.Empty;
        /// <summary>
        /// The publish URL. PostDocument appends a query string to it in place, which is why each
        /// publish call reassigns it from its Url argument.
        /// </summary>
        private string _baseURI = string.Empty;

        private string _workspaceGUID = string.Empty;
        private string _documentGUID = string.Empty;
        private string _accountGUID = string.Empty;

        /// <summary>
        /// Lives for the whole instance. CredentialCache.Add throws ArgumentException on a second
        /// entry with the same URL and Basic, so each publish removes the URL's earlier entry first.
        /// </summary>
        CredentialCache _credentials = new CredentialCache();
        private const string MethodGet = "GET";
        private const string MethodPost = "POST";
        private const string MethodPut = "PUT";
        private const string MethodDelete = "DELETE";
        private const string AuthTypeBasic = "Basic";
        private const int DefaultTimeOut = 50000;

        #endregion

        public PublishingClient()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Compares header names case-insensitively by upper-casing each, while counting positions.
        /// For example, keys Content-Type and MjSessionId give position 1, and the first value at
        /// that position is returned. Null means no such header.
        /// </summary>
        private StringBuilder GetMJSessionIDHeaderValue(HttpWebResponse response)
        {
            int position = -1;
            int index = -1;
            foreach (string key in response.Headers.Keys)
            {
                index++;
                if (key.ToUpper() == "MJSESSIONID" )
                {
                    position = index;
                    break;
                }
            }
            if (position != -1)
                return new StringBuilder(response.Headers.GetValues(position)[0]);
            else
                return null;
        }

        /// <summary>
        /// No method is set, so this sends a GET and discards the reply. Any failure, including an
        /// error status, is only written to the console.
        /// </summary>
        public void LogOutFromSession(string Url)
        {
            try
            {  
                _webrequest = GetWebRequest(Url);
                _response = (HttpWebResponse)_webrequest.GetResponse();
            }
            catch (Exception Ex)
            {
                System.Console.Write(Ex.Message);
            }
            finally
            {
                if (_webrequest != null)
                {
                    _webrequest.Abort();
                    _webrequest = null;
                }
                if (_response != null)
                {
                    _response.Close();
                    _response = null;
                }
                if (_requestStream != null)
                {
                    _requestStream.Close();
                    _requestStream = null;
                }
                if (_responseStream != null)
                {
                    _responseStream.Close();
                    _responseStream = null;
                }
                if (_webResponse != null)
                {
                    _webResponse.Close();
                    _webResponse = null;
                }
            }
        }

        /// <summary>
        /// Builds each request with a proxy only when the system proxy differs from the target.
        /// That proxy uses the current user's credentials unless a publish call supplied explicit
        /// ones.
        /// </summary>
        private HttpWebRequest GetWebRequest(string Url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
            //proxy setting in c#.        
            Uri target = new Uri(Url);
            WebProxy proxy = null;
            Uri defaultProxy = WebRequest.DefaultWebProxy.GetProxy(target);

            if (!string.IsNullOrEmpty(defaultProxy.AbsoluteUri) && defaultProxy.AbsoluteUri != target.AbsoluteUri)
            {    // it used proxy
                proxy = new WebProxy(defaultProxy);
                proxy.UseDefaultCredentials = true;
                if (_proxySpecified)
                {
                    proxy.Credentials = new NetworkCredential(_proxyUserName, _proxyPassword);
                }
                req.Proxy = proxy;
            }
            return req;
        }

        /// <summary>
        /// Every "/publish" is removed from the URL, so host/publish becomes host. That address is
        /// requested with a Basic credential kept in a cache of its own, separate from
        /// _credentials.
        /// </summary>
        public GetMjSessionidResponse GetMJSessionID(string Url, string userID, string password)
        {
            GetMjSessionidResponse response = new GetMjSessionidResponse();
            response.MJSessionID = null;
            // Starts as ExpectationFailed with a null ID; each path below replaces the ID with a
            // string.
            response.StatusCode = EmjHTTPResponseCode.ExpectationFailed;

            try
            {
                Url = Url.Replace("/publish", ""); 

                System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(userID, password);
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(new System.Uri(Url), AuthTypeBasic, credentials);

                _webrequest = GetWebRequest(Url);
     
                System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();

                _webrequest.Credentials = credentialCache;
                _webrequest.CookieContainer = cookieContainer;

                _response = (HttpWebResponse)_webrequest.GetResponse();

                // Error statuses never reach this test, because GetResponse throws for them, so
                // the else branch covers a success status other than 200.
                if (_response.StatusCode == HttpStatusCode.OK)
                {
                    response.MJSessionID = GetMJSessionIDHeaderValue(_response).ToString();
                    response.StatusCode = EmjHTTPResponseCode.OK;
                }
                else
                {
                    response.MJSessionID = "";
                    response.StatusCode = EmjHTTPResponseCode.ExpectationFailed;
                }
            }
            catch (WebException webEx)
            {
                // Only 401 and 403 are told apart; any other status, or no reply at all, gives
                // ExpectationFailed. The error reply is closed here because it is not one of the
                // fields the finally closes.
                HttpWebResponse errorResponse = webEx.Response as HttpWebResponse;
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.MJSessionID = "";
                    response.StatusCode = EmjHTTPResponseCode.Unauthorized;
                }
                else if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    response.MJSessionID = "";
                    response.StatusCode = EmjHTTPResponseCode.Forbidden;
                }
                else
                {
                    response.MJSessionID = "";
                    response.StatusCode = EmjHTTPResponseCode.ExpectationFailed;
                }
                if (errorResponse != null)
                {
                    errorResponse.Close();
                }
            }
            catch (Exception Ex)
            {
                System.Console.Write(Ex.Message);
                response.MJSessionID = "";
                response.StatusCode = EmjHTTPResponseCode.ExpectationFailed;
            }
            finally
            {
                if (_webrequest != null)
                {
                    _webrequest.Abort();
                    _webrequest = null;
                }
                if (_response != null)
                {
                    _response.Close();
                    _response = null;
                }
                if (_requestStream != null)
                {
                    _requestStream.Close();
                    _requestStream = null;
                }
                if (_responseStream != null)
                {
                    _responseStream.Close();
                    _responseStream = null;
                }
                if (_webResponse != null)
                {
                    _webResponse.Close();
                    _webResponse = null;
                }
            }
            return response;
        }

        /// <summary>
        /// A missing URL, user or password returns PreconditionFailed without sending any request.
        /// The result is OK only when the reply body holds an ID element. A failure other than a web
        /// error, such as a reply that is not XML, gives ExpectationFailed.
        /// </summary>
        public PublishResponse PublishDenaliDocument(string accountGUID, long accountUserID, string workspaceGUID, long workspaceSpaceID, string documentGUID, long documentSpaceID, string Url, string userID, string password, bool allowCopy, string proxyUserName, string proxyPassword, bool proxySpecified)
        {
            // The proxy settings are stored before the precondition check, so even a rejected call
            // changes what later requests on this instance use.
            _proxySpecified = proxySpecified;
            _proxyUserName = proxyUserName;
            _proxyPassword = proxyPassword;
            
            PublishResponse response = new PublishResponse();
            try
            {
                if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(password))
                {
                    response.StatusCode = EmjHTTPResponseCode.PreconditionFailed;
                    return response;
                }
                
                _workspaceGUID = workspaceGUID;
                _documentGUID = documentGUID;
                _accountGUID = accountGUID;

                _workspaceSpaceID = workspaceSpaceID;
                _documentSpaceID = documentSpaceID;
                _accountUserID = accountUserID;

                _baseURI = Url;
                _netCredential = new System.Net.NetworkCredential(userID, password);
                // Credentials are added before the request is built, replacing those of an earlier
                // publish to the same URL on this instance.
                _credentials.Remove(new System.Uri(_baseURI), AuthTypeBasic);
                _credentials.Add(new System.Uri(_baseURI), AuthTypeBasic, _netCredential);
                _allowCopy = allowCopy;

                // The reply is kept in _webResponse so the finally closes it however the method
                // exits. The ID comes from its body and the session ID from its headers.
                _webResponse = PostWorkSpaceDocument();            
                response.PublishedID = GetPublishedID(_webResponse);
                StringBuilder sessionid = GetMJSessionIDHeaderValue((HttpWebResponse)_webResponse);
                if (sessionid != null)
                {
                    response.MJSessionID = sessionid.ToString();
                }
                else
                {
                    response.MJSessionID = string.Empty;
                }

                // An empty ID, meaning the reply had no ID element, is reported as
                // InternalServerError even though the HTTP exchange succeeded.
                if (response.PublishedID != string.Empty)
                {
                    response.StatusCode = EmjHTTPResponseCode.OK;
                }
                else
                {
                    response.StatusCode = EmjHTTPResponseCode.InternalServerError;
                }
                return response;
            }
            catch (WebException webEx)
            {
                // An error reply's status is passed through as is. With no reply, such as after a
                // timeout or a failed name lookup, StatusCode keeps whatever value a new
                // PublishResponse holds.
                HttpWebResponse wresponse = (HttpWebResponse)webEx.Response;                
                if (wresponse != null)
                {
                    response.StatusCode = (EmjHTTPResponseCode)wresponse.StatusCode;
                    wresponse.Close();
                }
                return response;
            }
            catch (Exception)
            {
                response.StatusCode = EmjHTTPResponseCode.ExpectationFailed;
                return response;
            }
            finally
            {
                // Runs after the return value is computed, so returning from inside the try still
                // closes the request, its stream, the response and the response stream.
                if (_webrequest != null)
                {
                    _webrequest.Abort();
                    _webrequest = null;
                }
                if (_response != null)
                {
                    _response.Close();
                    _response = null;
                }
                if (_requestStream != null)
                {
                    _requestStream.Close();
                    _requestStream = null;
                }
                if (_responseStream != null)
                {
                    _responseStream.Close();
                    _responseStream = null;
                }
                if (_webResponse != null)
                {
                    _webResponse.Close();
                    _webResponse = null;
                }
            }
        }

        private string GetPublishedID(WebResponse response)
        {
            // Stored in the field rather than a local so that the caller's finally closes it once
            // the body is loaded.
            _responseStream = response.GetResponseStream(); 
            StreamReader sr = new StreamReader(_responseStream);
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, a DTD or entity that refers to an outside resource is not fetched.
            xmldoc.XmlResolver = null;
            xmldoc.Load(sr);
            // Matches elements named ID by qualified name at any depth, and the first in document
            // order wins. For example, <R><ID>42</ID></R> gives "42", a reply without an ID gives
            // an empty string, and a body that is not XML throws from Load.
            XmlNodeList nodes = xmldoc.GetElementsByTagName("ID");
            if (nodes.Count > 0)
            {
                return nodes.Item(0).InnerText;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same flow as PublishDenaliDocument, but sends the given XML as the body. Only
        /// WebException is caught here, so other failures reach the caller, such as a non-XML reply.
        /// </summary>
        public PublishResponse PublishDocument(string fileName, string xml, string Url, string userID, string password, bool allowCopy, string proxyUserName, string proxyPassword, bool proxySpecified)
        {
            _proxySpecified = proxySpecified;
            _proxyUserName = proxyUserName;
            _proxyPassword = proxyPassword;

            PublishResponse response = new PublishResponse();
            try
            {
                if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(password))
                {
                    response.StatusCode = EmjHTTPResponseCode.PreconditionFailed;
                    return response;
                }

                // Unlike PublishDenaliDocument, this leaves the GUID and space ID fields untouched
                // and takes only the body XML and the copy flag.
                _documentXML = xml;
                _baseURI = Url;
                _netCredential = new System.Net.NetworkCredential(userID, password);
                _credentials.Remove(new System.Uri(_baseURI), AuthTypeBasic);
                _credentials.Add(new System.Uri(_baseURI), AuthTypeBasic, _netCredential);
                _allowCopy = allowCopy;

                _webResponse = PostDocument(fileName);
                response.PublishedID = GetPublishedID(_webResponse);
                StringBuilder sessionid = GetMJSessionIDHeaderValue((HttpWebResponse)_webResponse);
                if (sessionid != null)
                {
                    response.MJSessionID = sessionid.ToString();
                }
                else
                {
                    response.MJSessionID = string.Empty;
                }

                if (response.PublishedID != string.Empty)
                {
                    response.StatusCode = EmjHTTPResponseCode.OK;
                }
                else
                {
                    response.StatusCode = EmjHTTPResponseCode.InternalServerError;
                }
            }
            catch (WebException webEx)
            {
                HttpWebResponse wresponse = (HttpWebResponse)webEx.Response;
                if (wresponse != null)
                {
                    response.StatusCode = (EmjHTTPResponseCode)wresponse.StatusCode;
                    wresponse.Close();
                }
                return response;
            }
            finally
            {
                if (_webrequest != null)
                {
                    _webrequest.Abort();
                    _webrequest = null;
                }
                if (_response != null)
                {
                    _response.Close();
                    _response = null;
                }
                if (_requestStream != null)
                {
                    _requestStream.Close();
                    _requestStream = null;
                }
                if (_responseStream != null)
                {
                    _responseStream.Close();
                    _responseStream = null;
                }
                if (_webResponse != null)
                {
                    _webResponse.Close();
                    _webResponse = null;
                }
            }
            // Reached on success and when the ID is empty; the precondition and web-error paths
            // return earlier.
            return response;
        }

        /// <summary>
        /// Uses a local request rather than _webrequest, so the finally does not abort it. Its
        /// response still reaches the caller's _webResponse and is closed there.
        /// </summary>
        private WebResponse PostDocument(string filename)
        {
            // _baseURI itself is extended, e.g. "?Copy=true&filename=a.xml", the file name escaped.
            // The credentials were registered on the bare URL, which is still a prefix of this one.
            // bool.ToString gives "True" or "False", hence the lowering.
            _baseURI = _baseURI + "?Copy=" + _allowCopy.ToString().ToLower() + "&filename=" + Uri.EscapeDataString(filename);

            HttpWebRequest request = GetWebRequest(_baseURI);
            CookieContainer cookieContainer = new CookieContainer();
            request.Credentials = _credentials;
            request.Method = MethodPost;
            request.CookieContainer = cookieContainer;
            // The XML goes out as text/raw, UTF-8 encoded, with ContentLength in bytes. The using
            // block closes the request stream before GetResponse is called.
            request.ContentType = "text/raw";
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteData;
            byteData = encoding.GetBytes(_documentXML);
            request.ContentLength = byteData.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteData, 0, byteData.Length);
            }
            return request.GetResponse();
        }

        /// <summary>
        /// Builds the body from the fields PublishDenaliDocument stored. The request and its stream
        /// are kept in fields so the caller's finally closes them.
        /// </summary>
        private WebResponse PostWorkSpaceDocument()
        {
            _webrequest = GetWebRequest(_baseURI);
            _webrequest.Credentials = _credentials;
            _webrequest.ContentType = "text/xml"; // text/xml, text/raw, application/octet-stream
            _webrequest.Method = MethodPost;

            StringBuilder strBuilder = new StringBuilder();
            // Braces are stripped from each GUID in the fields themselves, so "{abc}" becomes
            // "abc". A null GUID throws here, which PublishDenaliDocument reports as
            // ExpectationFailed.
            _documentGUID = _documentGUID.Replace("{", "");
            _documentGUID = _documentGUID.Replace("}", "");
            _accountGUID = _accountGUID.Replace("{", "");
            _accountGUID = _accountGUID.Replace("}", "");            
            _workspaceGUID = _workspaceGUID.Replace("{", "");
            _workspaceGUID = _workspaceGUID.Replace("}", "");

            strBuilder.Append("<PublishFromConnect  xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">");
            // The flag is lower-cased to true or false, and the long IDs are written with their
            // default ToString.
            strBuilder.Append("<AllowCopy>" + _allowCopy.ToString().ToLower() + "</AllowCopy>");
            strBuilder.Append("<DocumentId>" + _documentGUID + "</DocumentId>");
            strBuilder.Append("<DocumentSpaceId>" + _documentSpaceID + "</DocumentSpaceId>");
            strBuilder.Append("<DomainGuid>" + _accountGUID + "</DomainGuid>");
            strBuilder.Append("<DomainUserId>" + _accountUserID + "</DomainUserId>");            
            strBuilder.Append("<WorkspaceId>" + _workspaceGUID + "</WorkspaceId>");
            strBuilder.Append("<WorkspaceSpaceId>" + _workspaceSpaceID + "</WorkspaceSpaceId>");
            strBuilder.Append("</PublishFromConnect>");

            string requestContent = strBuilder.ToString();
            byte[] contentBytes = System.Text.Encoding.UTF8.GetBytes(requestContent);
            // ContentLength is the UTF-8 byte count of the assembled string and is set before the
            // body is written.
            _webrequest.ContentLength = contentBytes.Length;
            _requestStream = _webrequest.GetRequestStream();
            _requestStream.Write(contentBytes,0,contentBytes.Length);
            return(_webrequest.GetResponse());
        }
    }
}
