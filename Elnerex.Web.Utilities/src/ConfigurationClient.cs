/*
 * Fetches an XML list of service endpoint URLs from a server and keeps them in one SmjBaseUrls
 * value, falling back to built-in defaults. The constructor runs SetDefaults, so the held value
 * starts complete. GetBaseUrls then overwrites only the entries whose elements appear in the reply
 * and returns the held value. A null or empty address, or any failure while fetching or parsing,
 * resets every entry to its default and clears Succeeded.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;

namespace Elnerex.Web.Utilities
{
    // These members are public to allow access from Managed and UMC interfaces
    public struct ConferenceSettings
    {
        public string _version;
        public string _requestId;
        public string _clientId;
        public string _sessionId;
        public string _meetingId;
        public string _moderatorId;
        public string _meetingUrl;
    }

    /// <summary>
    /// COM registration: the fixed Guid and ProgId let COM clients create the class by name, and
    /// AutoDispatch exposes its public members to them through late binding only.
    /// </summary>
    [Guid("AC780A0A-7E40-4268-8B51-B65D12F5FBFA"),
    ProgId("Elnerex.Web.ConfigurationClient"),
    ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ConfigurationClient : IConfigurationClient, IDisposable
    {
        #region Members

        /// <summary>
        /// Element names matched case-sensitively against the reply. The global catalog entry comes
        /// from an element named provisioning, and Key names an attribute on
        /// transformation_services rather than an element.
        /// </summary>
        private const string TransformationServices = "transformation_services";
        private const string PublishedMaps = "published_maps";
        private const string ManageAccounts = "manage_accounts";
        private const string InviteUsers = "invite_users";
        private const string Publishing = "publishing";
        private const string WebConference = "web_conference";
        private const string ShareThis = "share_this";
        private const string Key = "key";
        private const string EmailNotification = "email_notification";
        private const string HyperlinkLauncher = "hyperlink_launcher";
        private const string SignOut = "sign_out";
        private const string ShareRegistration = "share_registration";
        private const string ForgotPassword = "forgot_password";
        private const string GlobalCatalogUrl = "provisioning";

        //Default Settings
        private const string TransformationServicesDefault = "https://trxplayer.vendor.example/AggregateHandler/AggregateHandler.ashx";
        /// <summary>
        /// Fallback values written by SetDefaults, one per element name above, with
        /// TransformationServicesKeyDefault supplying the key attribute's value.
        /// </summary>
        private const string PublishedMapsDefault = "https://catalyst.vendor.example/publish/list";
        private const string ManageAccountsDefault = "https://secure.vendor.example/mjc/users.aspx";
        private const string PublishingDefault = "https://ec.vendor.example/LwsPublishing/Lws.svc/publish";
        private const string WebConferenceDefault = "https://catalyst.vendor.example/conference/init";
        private const string ShareThisDefault = "https://catalyst.vendor.example/publish/share";
        private const string EmailNotificationUrlDefault = "https://ec2.vendor.example/ElCapitan/EmailNotificationHandler.ashx";
        private const string HyperlinkLauncherDefault = "http://vendor.example/openlink";
        private const string SignOutDefault = "https://catalyst.vendor.example/signout";
        private const string ShareRegistrationDefault = "https://secure.vendor.example/accounts/register.aspx";
        private const string ForgotPasswordDefault = "https://secure.vendor.example/accounts/forgotpassword.aspx";
        private const string InviteUsersUrlDefault = "https://secure.vendor.example/mjc/inviteUser.aspx";
        private const string TransformationServicesKeyDefault = "Alg1";
        private const string GlobalCatalogUrlDefault = "https://gc2.vendor.example/GetIdentityInformation.aspx";

        /// <summary>
        /// The single result kept across calls: it is filled in the constructor, updated in place
        /// by GetBaseUrls and returned by it, so an entry missing from one reply keeps its default
        /// or the value from an earlier call.
        /// </summary>
        private SmjBaseUrls _baseUrls;

        private HttpWebRequest _webRequest;
        private HttpWebResponse _webResponse;
          
        #endregion

        public void Dispose()
        {
        }

        /// <summary>
        /// Because defaults are set here, a reply that names only some elements still yields a full
        /// set of URLs.
        /// </summary>
        public ConfigurationClient()
        {
            SetDefaults();
        }

        /// <summary>
        /// Succeeded ends true only when a request was sent and the whole reply was read without an
        /// exception. Example: a reply of &lt;r&gt;&lt;sign_out&gt;X&lt;/sign_out&gt;&lt;/r&gt;
        /// changes SignOutUrl to X and leaves the other thirteen entries as they were.
        /// </summary>
        public SmjBaseUrls GetBaseUrls(string serverAddress)
        {
            // Set first so that any later failure can clear it through SetDefaults; the success
            // path never changes it again.
            _baseUrls.Succeeded = true;
            if (serverAddress != null && serverAddress.Length != 0)
            {
                try
                {
                    // A malformed address throws here, before any request exists, and the general
                    // catch turns that into defaults.
                    Uri target = new Uri(serverAddress);                    
                    _webRequest = (HttpWebRequest)WebRequest.Create(serverAddress);

                    //proxy setting in c#.                            
                    WebProxy proxy = null;
                    // GetProxy returns the target itself when system settings bypass the proxy, so
                    // a different URI means a proxy is needed. That proxy then uses the current
                    // user's default credentials.
                    Uri defaultProxy = WebRequest.DefaultWebProxy.GetProxy(target);
                    if (!string.IsNullOrEmpty(defaultProxy.AbsoluteUri) && defaultProxy.AbsoluteUri != target.AbsoluteUri)
                    {
                        proxy = new WebProxy(defaultProxy);
                        proxy.UseDefaultCredentials = true;
                        _webRequest.Proxy = proxy;
                    }

                    // GetResponse throws WebException on an error status as well as on a network
                    // failure, so both fall back to defaults.
                    _webResponse = (HttpWebResponse)_webRequest.GetResponse();

                    StreamReader streamReader = new StreamReader(_webResponse.GetResponseStream());
                    String returnXml = streamReader.ReadToEnd();
                    XmlTextReader xmlReader = new XmlTextReader(new StringReader(returnXml));
                    xmlReader.XmlResolver = null;

                    // Reading an element's content leaves the reader on the node after it, which may
                    // be the next element, so the reader moves on only where nothing was read.
                    xmlReader.Read();
                    while (!xmlReader.EOF)
                    {
                        // Only start tags are matched. An unmatched element is stepped into by a
                        // single Read, so its children are still examined, and a recognised
                        // element nested at any depth, such as under a root wrapper, is picked up.
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (xmlReader.Name)
                            {
                                case TransformationServices:
                                    
                                    // The key attribute is optional. MoveToElement returns the
                                    // reader from the attribute to the element, so that the
                                    // element's text is what is read next.
                                    if (xmlReader.MoveToAttribute(Key))
                                    {
                                        _baseUrls.TransformationServicesKey = xmlReader.ReadContentAsString();
                                    }
                                    xmlReader.MoveToElement();
                                   
                                    // ReadElementContentAsString throws if the element holds child
                                    // elements. The catch then discards every value already read
                                    // and writes the defaults instead.
                                    _baseUrls.TransformationServicesUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case PublishedMaps:
                                    _baseUrls.PublishedMapsUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case ManageAccounts:
                                    _baseUrls.ManageAccountsUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case Publishing:
                                    _baseUrls.PublishingUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case WebConference:
                                    _baseUrls.WebConferenceUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case ShareThis:
                                    _baseUrls.ShareThisUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case EmailNotification:
                                    _baseUrls.EmailNotificationHandlerUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case HyperlinkLauncher:
                                    _baseUrls.HyperlinkLauncherUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case SignOut:
                                    _baseUrls.SignOutUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case ShareRegistration:
                                    _baseUrls.ShareRegistrationUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case ForgotPassword:
                                    _baseUrls.ForgotPasswordUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case InviteUsers:
                                    _baseUrls.InviteUsersUrl = xmlReader.ReadElementContentAsString();
                                    break;
                                case GlobalCatalogUrl:
                                    _baseUrls.GlobalCatalogUrl = xmlReader.ReadElementContentAsString();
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
                catch (WebException)
                {
                    // A web failure and any other failure end the same way: every entry is reset,
                    // including those already taken from the reply, and Succeeded becomes false.
                    SetDefaults();
                }
                catch (Exception)
                {
                    SetDefaults();
                }
                finally
                {
                    // Runs on every path. The request is aborted even after a completed read, and
                    // closing the response releases its stream.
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
                }
            }
            else
            {
                // A null or empty address writes defaults and clears Succeeded without any network
                // access.
                SetDefaults();
            }

            return _baseUrls;
        }

        /// <summary>
        /// Writes every entry, including the key, so no value from an earlier reply survives. This
        /// is the only place Succeeded becomes false.
        /// </summary>
        private void SetDefaults()
        {
            _baseUrls.ManageAccountsUrl = ManageAccountsDefault;
            _baseUrls.PublishedMapsUrl = PublishedMapsDefault;
            _baseUrls.PublishingUrl = PublishingDefault;
            _baseUrls.ShareThisUrl = ShareThisDefault;
            _baseUrls.TransformationServicesUrl = TransformationServicesDefault;
            _baseUrls.WebConferenceUrl = WebConferenceDefault;
            _baseUrls.TransformationServicesKey = TransformationServicesKeyDefault;
            _baseUrls.EmailNotificationHandlerUrl = EmailNotificationUrlDefault;
            _baseUrls.HyperlinkLauncherUrl = HyperlinkLauncherDefault;
            _baseUrls.SignOutUrl = SignOutDefault;
            _baseUrls.ShareRegistrationUrl = ShareRegistrationDefault;
            _baseUrls.ForgotPasswordUrl = ForgotPasswordDefault;
            _baseUrls.InviteUsersUrl = InviteUsersUrlDefault;
            _baseUrls.GlobalCatalogUrl = GlobalCatalogUrlDefault;
            _baseUrls.Succeeded = false;
        }
    }
}
