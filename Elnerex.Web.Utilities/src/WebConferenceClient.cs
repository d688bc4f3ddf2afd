/*
 * Posts a form-encoded request to a conference server and turns the XML reply into an
 * InitWebConferenceResponse holding a return code, conference settings and error details. The
 * return code starts as ServiceUnavailable and takes the HTTP status on a successful exchange. An
 * Error element in the body can then override it, or on failure the error reply's status or
 * ExpectationFailed replaces it. The request, streams and readers are held in fields only for one
 * call and are closed and cleared in its finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Elnerex.Web.Utilities
{
    [Guid("1A7FED64-4D2D-4282-8809-8ACFA475634F"),
    ProgId("Elnerex.Web.WebConferenceClient"),
    ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class WebConferenceClient : IWebConferenceClient, IDisposable
    {
        #region Members

        /// <summary>
        /// Set and released within InitWebConference. They are fields only so the finally can close
        /// whichever were opened before a failure.
        /// </summary>
        private HttpWebRequest _webRequest;
        private HttpWebResponse _webResponse;
        private Stream _requestStream;
        private StreamReader streamReader;
        private XmlTextReader xmlReader;

        /// <summary>
        /// Element names matched case-sensitively against the reply. Unmatched elements, including
        /// any wrapper, are stepped into rather than skipped, so these names are found at any
        /// depth.
        /// </summary>
        private const string Version = "Version";
        private const string RequestId = "RequestId";
        private const string ClientId = "ClientId";
        private const string SessionId = "SessionId";
        private const string MeetingId = "MeetingId";
        private const string ModeratorId = "ModeratorId";
        private const string MeetingUrl = "MeetingUrl";
        private const string Error = "Error";
        private const string ErrorMsg = "ErrorMsg";
        private const string Redirect = "Redirect";

        #endregion

        public void Dispose()
        {
        }

        public WebConferenceClient()
        {
            _webRequest = null;
            _webResponse = null;
            _requestStream = null;
            streamReader = null;
            xmlReader = null;
        }

        /// <summary>
        /// A null server URL returns ServiceUnavailable without sending anything. The proxy flag
        /// replaces the default proxy credentials with the given user name and password, but only
        /// when a proxy is in use.
        /// </summary>
        public InitWebConferenceResponse InitWebConference(string serverurl, string postData, string locale, string proxyUserName, string proxyPassword, bool proxy)
        {
            InitWebConferenceResponse response = new InitWebConferenceResponse();
            response._returnCode = EmjHTTPResponseCode.ServiceUnavailable;
            if (serverurl != null)
            {                
                try
                {
                    // ASCII encoding turns each non-ASCII character into "?", so such characters
                    // reach the server altered. A null postData throws here and yields
                    // ExpectationFailed.
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] byteData = encoding.GetBytes(postData);
                    _webRequest = (HttpWebRequest)WebRequest.Create(serverurl); //request the web resource.

                    //proxy setting in c#.        
                    Uri target = new Uri(serverurl);
                    WebProxy proxyToUse = null;
                    Uri defaultProxy = WebRequest.DefaultWebProxy.GetProxy(target);
                    if (!string.IsNullOrEmpty(defaultProxy.AbsoluteUri) && defaultProxy.AbsoluteUri != target.AbsoluteUri)
                    {    // it used proxy                    
                        proxyToUse = new WebProxy(defaultProxy);
                        proxyToUse.UseDefaultCredentials = true;
                        if (proxy)
                        {
                            proxyToUse.Credentials = new NetworkCredential(proxyUserName, proxyPassword);    
                        }
                        _webRequest.Proxy = proxyToUse;
                    }
                             
                    _webRequest.Headers.Add("Accept-Language", locale);
                    // Define the HTTP method for posting data
                    _webRequest.Method = "POST";
                    // Agree on the content & encoding type as application/x-www-form-urlencoded
                    _webRequest.ContentType = "application/x-www-form-urlencoded";
                    // Tell the server how long the request will be in bytes
                    _webRequest.ContentLength = byteData.Length;
                    // Open a connection to the server and get a stream object 
                    _requestStream = _webRequest.GetRequestStream();
                    // To send the data, you write to the stream.
                    _requestStream.Write(byteData, 0, byteData.Length);
                    // Close the stream object
                    _requestStream.Close();

                    // Call the server,check for the response
                    _webResponse = (HttpWebResponse)_webRequest.GetResponse();
                    // Taken before the body is parsed. Only a success status reaches this point,
                    // and an Error element below may still replace it.
                    response._returnCode = (EmjHTTPResponseCode)_webResponse.StatusCode;
                    streamReader = new StreamReader(_webResponse.GetResponseStream());
                    String returnXml = streamReader.ReadToEnd();
                    xmlReader = new XmlTextReader(new StringReader(returnXml));
                    xmlReader.XmlResolver = null;

                    // Reading an element's content leaves the reader on the node after it, which may
                    // be the next element, so the reader moves on only where nothing was read.
                    xmlReader.Read();
                    while (!xmlReader.EOF)
                    {
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (xmlReader.Name)
                            {
                                case Version:
                                    response._conferenceSettings._version = xmlReader.ReadElementContentAsString();
                                    break;
                                case RequestId:
                                    response._conferenceSettings._requestId = xmlReader.ReadElementContentAsString();
                                    break;
                                case ClientId:
                                    response._conferenceSettings._clientId = xmlReader.ReadElementContentAsString();
                                    break;
                                case SessionId:
                                    response._conferenceSettings._sessionId = xmlReader.ReadElementContentAsString();
                                    break;
                                case MeetingId:
                                    response._conferenceSettings._meetingId = xmlReader.ReadElementContentAsString();
                                    break;
                                case ModeratorId:
                                    response._conferenceSettings._moderatorId = xmlReader.ReadElementContentAsString();
                                    break;
                                case MeetingUrl:
                                    response._conferenceSettings._meetingUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case Error:
                                    // Error text of "401" becomes Unauthorized; any other text,
                                    // even an empty one, becomes ExpectationFailed, whatever the
                                    // HTTP status was. If several Error elements appear, the last
                                    // one read wins.
                                    if (xmlReader.ReadElementContentAsString() == "401")
                                    {
                                        response._returnCode = EmjHTTPResponseCode.Unauthorized;
                                    }
                                    else
                                    {
                                        response._returnCode = EmjHTTPResponseCode.ExpectationFailed;
                                    }
                                    break;
                                case ErrorMsg:
                                    // The message and the redirect are stored independently of the
                                    // Error element, so either may be set while the return code
                                    // stays at the HTTP status.
                                    response._error._errorMessage = xmlReader.ReadElementContentAsString();
                                    break;
                                case Redirect:
                                    response._error._redirect = xmlReader.ReadElementContentAsString();
                                    break;
                                default:
                                    xmlReader.Read();
                                    break;
                            }
                        }
                        else
                        {
                            xmlReader.Read();
                        }
                    }   
                }
                catch (WebException ex)
                {
                    // An error reply's numeric status is cast to the return code, and the reply is
                    // closed here because it is not held in a field. With no reply, such as after
                    // a failed connection, the code is ExpectationFailed.
                    HttpWebResponse webresponse = (HttpWebResponse)ex.Response;
                    if (webresponse != null)
                    {
                        response._returnCode = (EmjHTTPResponseCode)webresponse.StatusCode;
                        webresponse.Close();
                    }
                    else
                    {
                        response._returnCode = EmjHTTPResponseCode.ExpectationFailed;
                    }
                }
                catch (Exception)
                {
                    // Any other failure, such as malformed XML or an element with child elements
                    // read as text, gives ExpectationFailed. Settings parsed before the failure
                    // remain in the response.
                    response._returnCode = EmjHTTPResponseCode.ExpectationFailed;
                }
                finally
                {
                    // Each handle is closed and nulled, so the same instance can start another
                    // call.
                    if (_webRequest != null)
                    {
                        _webRequest.Abort();
                        _webRequest = null;
                    }

                    if (_webResponse != null)
                    {
                        _webResponse.Close();
                        _webResponse = null;
                    }
                    if (_requestStream != null)
                    {
                        _requestStream.Close();
                        _requestStream = null;
                    }

                    if (streamReader != null)
                    {
                        streamReader.Close();
                        streamReader = null;
                    }

                    if (xmlReader != null)
                    {
                        xmlReader.Close();
                        xmlReader = null;
                    }
                    
                }
            }
            // Returned on every path, including the null-URL case where nothing was sent.
            return response;
        }
    }
}
