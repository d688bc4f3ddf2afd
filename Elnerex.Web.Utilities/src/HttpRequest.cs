/*
 * Sends one HTTP request whose method, URL, content type and body are set beforehand through the
 * four setters, then reports the status as an EmjHTTPResponseCode. These values live in instance
 * fields, so the setters must run before MakeRequest, and their values persist into later calls on
 * the same instance. The body is always written, UTF-8 encoded, and the request and response are
 * closed before MakeRequest returns.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Elnerex.Web.Utilities
{
    [Guid("275E053C-935C-4f77-99E1-4D20B36FB451"),
     ProgId("Elnerex.Web.HTTPRequest"),
     ComVisible(true),
     ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class HTTPRequest : IHTTPRequest, IDisposable
    {
        #region Members

        private HttpWebRequest _webRequest;
        private HttpWebResponse _webResponse;
        private Stream _requestStream;

        private string _URL;
        private string _method;
        private string _contentType;
        private string _postData;

        #endregion
        
        /// <summary>
        /// The strings start empty rather than null. An unset URL therefore fails inside
        /// MakeRequest's try and yields InternalServerError, while an unset body goes out as an
        /// empty body.
        /// </summary>
        public HTTPRequest()
        {
            _webRequest = null;                  
            _webResponse = null;                 
            _requestStream = null;

            _URL = "";
            _method = "";
            _contentType = "";
            _postData = "";
        }
      
        public void SetMethod(String method)
        {
            _method = method;
        }

        public void SetURL(string URL )
        {
            _URL = URL;
        }

        public void SetContentType(String contentType)
        {
            _contentType = contentType;
        }

        public void SetPostData(String data)
        {   
            _postData = data;
        }

        public EmjHTTPResponseCode MakeRequest(bool proxySpecified, string proxyUserName, string proxyPassword)
        {                                            
            // NotFound survives only when the URL or body was set to null, because that skips the
            // request entirely.
            EmjHTTPResponseCode responseCode = EmjHTTPResponseCode.NotFound;
           
            // A method left unset (empty, as the constructor leaves it) or null becomes POST. The
            // content type below follows the same rule.
            if(string.IsNullOrEmpty(_method))
            {
                // The default is written back into the field, so later calls on this instance keep
                // POST unless SetMethod changes it.
                _method = "POST";
            }
            
            if( string.IsNullOrEmpty(_contentType) )
            {
                _contentType = "application/x-www-form-urlencoded";
            }
            
            if(_URL != null && _postData != null)
            {
                try
                {
                    _webRequest = (HttpWebRequest)WebRequest.Create(_URL);

                    //proxy setting in c#.        
                    Uri target = new Uri(_URL);
                    WebProxy proxy = null;
                    Uri defaultProxy = WebRequest.DefaultWebProxy.GetProxy(target);
                    if (!string.IsNullOrEmpty(defaultProxy.AbsoluteUri) && defaultProxy.AbsoluteUri != target.AbsoluteUri)
                    {    
                        // proxy is required 
                        proxy = new WebProxy(defaultProxy);
                        proxy.UseDefaultCredentials = true;
                        // Explicit credentials replace the default ones only when a proxy is in
                        // use at all.
                        if (proxySpecified)
                        {
                            proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);    
                        }
                        _webRequest.Proxy = proxy;
                    }

                    UTF8Encoding encoding = new UTF8Encoding();
                    
                    byte[] postData;
                    postData = encoding.GetBytes(_postData);
                        
                    _webRequest.Method = _method;
                    _webRequest.ContentType = _contentType;
                    // ContentLength counts encoded bytes, not characters: "é" is one character but
                    // two UTF-8 bytes.
                    _webRequest.ContentLength = postData.Length;

                    _requestStream = _webRequest.GetRequestStream();
                    _requestStream.Write(postData,0,postData.Length);
                    
                    _requestStream.Close();
                    
                    _webResponse = (HttpWebResponse)_webRequest.GetResponse();

                    // Only success statuses arrive here, since GetResponse throws WebException for
                    // error statuses. The numeric status is cast straight to the enum.
                    responseCode = (EmjHTTPResponseCode)_webResponse.StatusCode;
                  
                    _webRequest.Abort();
                    _webResponse.Close();                        
                }
                catch (WebException)
                {  
                    // Every failure is reported as InternalServerError, including an HTTP error
                    // reply such as 404, whose own status is never read.
                    responseCode =  EmjHTTPResponseCode.InternalServerError;
                }
                catch (Exception )
                {
                    responseCode =  EmjHTTPResponseCode.InternalServerError;
                }
                finally
                {   
                    // Nulling the fields lets the same instance make another request.
                    if (_webRequest != null)
                    {
                        _webRequest.Abort();
                        _webRequest = null;
                    }
                    
                    if( _webResponse != null)
                    {
                        _webResponse.Close();
                        _webResponse = null;
                    }
                }
                return responseCode;
            }

            return responseCode;
        }

        public void Dispose()
        {
            
        }
    }
}
